/*
 * Turns wizard choices into the definition of a field-assigning step that works through a web
 * access repository connection, and reads such definitions back. A WARepositoryModel, which is
 * given this instance, is shared by the search, field-assigning and run-process models. The five
 * pages run in order: connection, search, template, fields, then run. Serialized attributes cover
 * the service address, repository, Windows flag and query, then the template settings and one
 * element per field mapping, before RunProcessModel builds the final array. LoadCredential asks
 * only for a user name and password and stores them in the shared model once the dialog returns
 * OK.
 */
using Obnevio.Connector .Wizard .Model ;
using Obnevio.Connector .Wizard .View ;
using Obnevio.Connector .Wizard .ViewModel ;
using Obnevio.Connector .Service ;
using Obnevio.Connector .Models ;
using Obnevio.Connector .Dialogs .ViewModel ;
using Obnevio .Connector .Token ;
namespace Obnevio.Connector .Wizard .Model {
using System ;
using System.Collections.Generic ;
using System.Windows ;
using System.Windows .Interop ;
using System.Xml ;
using Obnevio.Connector .Wizard .View ;
using Obnevio.Connector .Wizard .ViewModel ;
using Obnevio.Connector .Dialogs ;
internal class  AssignFieldsWAStepModel :StepModelBase, ILoadCredential, IParentWindowProvider
{
List<WizardStep>_steps ;
WARepositoryModel _waRepoModel ;
SearchModel _searchModel ;
FieldAssigningModel _fieldAssigningModel ;
ITokenProvider _tokenProvider ;
RunProcessModel _runProcessModel ;
 public AssignFieldsWAStepModel (ITokenProvider tokenProvider ,IApplicationOptionProvider appOptions )
{
_tokenProvider =tokenProvider ;
_waRepoModel =new WARepositoryModel(WARepositoryFlags.AllowWebAccessAPIOnly ,this ,null );/* No valid WA URL used, enforce WAConnectorIntegrationService*/
// The flag is set on the shared model before the search, field-assigning and run-process models
// receive it.
_waRepoModel .UseNewSearchSyntax =true ;
_searchModel =new SearchModel(_waRepoModel ,tokenProvider ,false);
_fieldAssigningModel =new FieldAssigningModel(tokenProvider ,_waRepoModel ,false);
_runProcessModel =new RunProcessModel(tokenProvider ,_waRepoModel ,appOptions ,false);
}
protected override List<WizardStep >GetWizardStepsInternal ()
{
// Pages are built on the first call and cached, and the window providers are attached only after
// they exist.
if (_steps ==null )
{
_steps =new List<WizardStep>{new WizardStep (new CALDADORWizardWARepoPageViewModel (_waRepoModel ),typeof (CALDADORWizardWARepoPageView)),new WizardStep (new CALDADORWizardSearchPageViewModel (_searchModel ),typeof (CALDADORWizardSearchPageView)),new WizardStep (new CALDADORWizardAssignTemplatePageViewModel (_fieldAssigningModel ),typeof (CALDADORWizardAssignTemplatePageView)),new WizardStep (new CALDADORWizardAssignFieldPageViewModel (_fieldAssigningModel ,false ),typeof (CALDADORWizardAssignFieldPageView)),new WizardStep (new CALDADORWizardRunProcessPageViewModel (_runProcessModel ,this ),typeof (CALDADORWizardRunProcessPageView))};
_waRepoModel .ParentWndProvider =this ;
_fieldAssigningModel .ParentWndProvider =this ;
}
return _steps ;
}
protected override bool CheckLFCStepCompatibilityInternal (CALDADORStepDef []steps )
{
if (steps .Length ==0 )
return false ;

// Only the first definition's type is tested. On a match, the repository, search and
// field-assigning models keep the array even if the run-process check then fails.
if (BuiltInConstant .Convert (steps [0 ].Type )==CALDADORBuiltInStep .AssignFieldThroughWA)
{
_waRepoModel .AssociatedSteps =steps ;
_searchModel .AssociatedSteps =steps ;
_fieldAssigningModel .AssociatedSteps =steps ;
}
else
return false ;
return _runProcessModel .CheckCALDADORStepCompatibilityInternal (steps );
}
protected override CALDADORStepDef []ToLFCStepDefInternal ()
{
CALDADORStepDef step =new CALDADORStepDef();
step .Type =BuiltInConstant .Convert (CALDADORBuiltInStep .AssignFieldThroughWA );
// The address comes from GetWAConnectorIntegrationService, not from a URL stored on the model.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .WebAccessUrl ,Value =_waRepoModel .GetWAConnectorIntegrationService ()});
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFRepository ,Value =_waRepoModel .Repository });
// Only the Windows flag is written, as "True" or "False". The user name and password stay out of
// the definition.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .WindowsAuth ,Value =System .Convert .ToString (_waRepoModel .UseWindowsAuthentication )});
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFQuery ,Value =_searchModel .Query });
// AssignNewTemplate adds NewTemplate and RemoveOldFields, NoTemplate adds neither, and any other
// mode adds only RemoveOldFields.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .AssignTemplateMode ,Value =System .Convert .ToString ((int )_fieldAssigningModel .AssignTemplateValueMode )});
if (_fieldAssigningModel .AssignTemplateValueMode ==AssignTemplateMode.AssignNewTemplate )
{
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .NewTemplate ,Value =_fieldAssigningModel .TemplateName });
}
if (_fieldAssigningModel .AssignTemplateValueMode !=AssignTemplateMode.NoTemplate )
{
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .RemoveOldFields ,Value =XmlConvert .ToString (_fieldAssigningModel .RemoveOriginalFields )});
}
var fieldList =new List<CALDADORElementDef>();
// Individual fields are emitted before template fields. The mode's integer is added only when the
// mode is not useLFValue.
foreach (LFFieldValueMappingModel field in _fieldAssigningModel .SelectedIndividualFields )
{
CALDADORElementDef element =new CALDADORElementDef{Name =BuiltInConstant .LFFieldMapping};
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldName ,Value =field .FieldName });
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldValue ,Value =field .FieldValue });
if (field .AssignFieldMode !=AssignFieldValueEvaluationMode.useLFValue )
{
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .AssignFieldValueMode ,Value =System .Convert .ToString ((int )field .AssignFieldMode )});
}
fieldList .Add (element );}

foreach (LFFieldValueMappingModel field in _fieldAssigningModel .SelectedTemplateFields )
{
CALDADORElementDef element =new CALDADORElementDef{Name =BuiltInConstant .LFFieldMapping};
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldName ,Value =field .FieldName });
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldValue ,Value =field .FieldValue });
if (field .AssignFieldMode !=AssignFieldValueEvaluationMode.useLFValue )
{
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .AssignFieldValueMode ,Value =System .Convert .ToString ((int )field .AssignFieldMode )});
}
fieldList .Add (element );}

step .Elements .AddRange (fieldList );
// The one-element array is completed by RunProcessModel, and its result is returned.
return _runProcessModel .ToCALDADORStepDef (new CALDADORStepDef []{step });
}
#region ILoadCredential Members

public bool LoadCredential ()
{
// The dialog starts from the repository name and the current user name only.
CALDADORLoginDialogWPFViewModel loginModel =new CALDADORLoginDialogWPFViewModel(_waRepoModel .Repository );
loginModel .User =_waRepoModel .UserName ;
CALDADORLoginDialogWPF loginDialog =new CALDADORLoginDialogWPF(loginModel );
// The owner is the first page's owner window, so the pages must exist before this call.
loginDialog .Owner =_steps [0 ].ViewModel .Context .Owner ;
var result =loginDialog .ShowDialog ();
// Both false and null from ShowDialog report failure and leave the stored credentials unchanged.
if (result !=true )
return false ;
// The user name and password are read from the dialog's Model rather than from the local instance
// passed in.
loginModel =loginDialog .Model ;
_waRepoModel .UserName =loginModel .User ;
_waRepoModel .Password =loginModel .Password ;

return true ;
}
#endregion

#region IParentWindowProvider Members

public Window GetParentWindow ()
{
return _steps [0 ].ViewModel .Context .Owner ;
}
public IntPtr GetParentWindowHandle ()
{
// WindowInteropHelper gives IntPtr.Zero while the owner window has no native handle yet.
var helper =new WindowInteropHelper (_steps [0 ].ViewModel .Context .Owner );
return helper .Handle ;
}
#endregion

}
}
