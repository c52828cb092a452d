/*
 * Turns wizard choices into the definition of a field-assigning step that finds its documents with
 * a search against a networked repository, and reads such definitions back. One
 * NetworkRepositoryModel is shared by the search, field-assigning and run-process models. The five
 * pages run in order: connection, search, template, fields, then run. Serializing writes the
 * connection settings and query as attributes, then the template settings and one element per
 * field mapping, and passes the step to RunProcessModel for its final form. The page list is built
 * once, and the parent-window methods depend on it existing.
 */
using Obnevio.Connector .Wizard .Model ;
using Obnevio.Connector .Wizard .View ;
using Obnevio.Connector .Wizard .ViewModel ;
using Obnevio.Connector .Service ;
using Obnevio.Connector .Models ;
using Obnevio .Connector .Token ;
namespace Obnevio .Connector .Wizard .Model {
using System ;
using System.Collections.Generic ;
using System.Windows ;
using System.Windows .Interop ;
using System.Xml ;
using Obnevio.Connector .Wizard.View ;
using Obnevio.Connector .Wizard.ViewModel ;
internal class  AssignFieldsStepModel :StepModelBase, IParentWindowProvider
{
List<WizardStep>_steps ;
NetworkRepositoryModel _loginModel ;
SearchModel _searchModel ;
FieldAssigningModel _fieldAssigningModel ;
ITokenProvider _tokenProvider ;
RunProcessModel _runProcessModel ;
 public AssignFieldsStepModel (ITokenProvider tokenProvider ,IApplicationOptionProvider appOptions )
{
_tokenProvider =tokenProvider ;
_loginModel =new NetworkRepositoryModel(true,true,true);
// The search, field-assigning and run-process models hold the same repository object, so edits
// made on the connection page are visible through each of them.
_searchModel =new SearchModel(_loginModel ,tokenProvider ,false);
_fieldAssigningModel =new FieldAssigningModel(tokenProvider ,_loginModel ,false);
_runProcessModel =new RunProcessModel(tokenProvider ,_loginModel ,appOptions ,false);
}
protected override List<WizardStep >GetWizardStepsInternal ()
{
// Built on the first call and cached, so later calls return the same pages with their state.
if (_steps ==null )
{
_steps =new List<WizardStep>{new WizardStep (new CALDADORWizardNetworkRepoPageViewModel (_loginModel ,true ),typeof (CALDADORWizardNetworkRepoPageView)),new WizardStep (new CALDADORWizardSearchPageViewModel (_searchModel ),typeof (CALDADORWizardSearchPageView)),new WizardStep (new CALDADORWizardAssignTemplatePageViewModel (_fieldAssigningModel ),typeof (CALDADORWizardAssignTemplatePageView)),new WizardStep (new CALDADORWizardAssignFieldPageViewModel (_fieldAssigningModel ,false ),typeof (CALDADORWizardAssignFieldPageView)),new WizardStep (new CALDADORWizardRunProcessPageViewModel (_runProcessModel ,this ),typeof (CALDADORWizardRunProcessPageView))};
// Window providers are attached only once the pages exist, since the providers read the first
// page's owner.
_loginModel .ParentWndProvider =this ;
_fieldAssigningModel .ParentWndProvider =this ;
}
return _steps ;
}
protected override bool CheckLFCStepCompatibilityInternal (CALDADORStepDef []steps )
{
if (steps .Length ==0 )
return false ;

// A match needs the first definition's type to be AssignField. The full array then goes to the
// repository, search and field-assigning models before the run-process model has the final say, so
// those three keep it even if that check fails.
if (BuiltInConstant .Convert (steps [0 ].Type )==CALDADORBuiltInStep .AssignField)
{
_loginModel .AssociatedSteps =steps ;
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
step .Type =BuiltInConstant .Convert (CALDADORBuiltInStep .AssignField );
// The repository type is stored as a bool that is true only for Cloud. System.Convert writes bools
// capitalised, as "True" or "False", unlike the lowercase XmlConvert output used for
// RemoveOldFields below.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFRepositoryType ,Value =System .Convert .ToString (_loginModel .RepositoryType ==CALDADORRepositoryType .Cloud )});
// Name and port are taken from the ServerName object and written as two separate attributes.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFServer ,Value =_loginModel .ServerName .Name });
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFPort ,Value =System .Convert .ToString (_loginModel .ServerName .Port )});
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFRepository ,Value =_loginModel .Repository });
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .UseSSL ,Value =System .Convert .ToString (_loginModel .UseSSL )});
// Windows and LFDS authentication are written as two separate flags. No user name or password
// attribute is written.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .WindowsAuth ,Value =System .Convert .ToString (_loginModel .WindowsUser )});
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFDSAuth ,Value =System .Convert .ToString (_loginModel .LFDSUser )});
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFDSAddress ,Value =System .Convert .ToString (_loginModel .LFDSAddress )});
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFDSRealm ,Value =System .Convert .ToString (_loginModel .LFDSRealm )});
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFQuery ,Value =_searchModel .Query });
// Same rule as elsewhere: AssignNewTemplate adds NewTemplate and RemoveOldFields, NoTemplate adds
// neither, and other modes add only RemoveOldFields.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .AssignTemplateMode ,Value =((int )_fieldAssigningModel .AssignTemplateValueMode ).ToString ()});
if (_fieldAssigningModel .AssignTemplateValueMode ==AssignTemplateMode.AssignNewTemplate )
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .NewTemplate ,Value =_fieldAssigningModel .TemplateName });
if (_fieldAssigningModel .AssignTemplateValueMode !=AssignTemplateMode.NoTemplate )
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .RemoveOldFields ,Value =XmlConvert .ToString (_fieldAssigningModel .RemoveOriginalFields )});
var fieldList =new List<CALDADORElementDef>();
// Individual fields come before template fields. A mapping in useLFValue mode carries only a name
// and a value; any other mode also gets the mode's integer.
foreach (LFFieldValueMappingModel field in _fieldAssigningModel .SelectedIndividualFields )
{
CALDADORElementDef element =new CALDADORElementDef{Name =BuiltInConstant .LFFieldMapping};
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldName ,Value =field .FieldName });
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldValue ,Value =field .FieldValue });
if (field .AssignFieldMode !=AssignFieldValueEvaluationMode.useLFValue )
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .AssignFieldValueMode ,Value =System .Convert .ToString ((int )field .AssignFieldMode )});
fieldList .Add (element );}

foreach (LFFieldValueMappingModel field in _fieldAssigningModel .SelectedTemplateFields )
{
CALDADORElementDef element =new CALDADORElementDef{Name =BuiltInConstant .LFFieldMapping};
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldName ,Value =field .FieldName });
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldValue ,Value =field .FieldValue });
if (field .AssignFieldMode !=AssignFieldValueEvaluationMode.useLFValue )
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .AssignFieldValueMode ,Value =System .Convert .ToString ((int )field .AssignFieldMode )});
fieldList .Add (element );}

step .Elements .AddRange (fieldList );
// The step goes to RunProcessModel in a one-element array, and that model's result is returned.
return _runProcessModel .ToCALDADORStepDef (new CALDADORStepDef []{step });
}
#region IParentWindowProvider Members

public Window GetParentWindow ()
{
// Relies on GetWizardStepsInternal having filled _steps.
return _steps [0 ].ViewModel .Context .Owner ;
}
public IntPtr GetParentWindowHandle ()
{
// The handle is IntPtr.Zero while the owner window has no native handle yet.
var helper =new WindowInteropHelper (_steps [0 ].ViewModel .Context .Owner );
return helper .Handle ;
}
#endregion

}
}
