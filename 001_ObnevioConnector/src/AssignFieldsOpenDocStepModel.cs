/*
 * Turns wizard choices into the definition of a field-assigning step that acts on the currently
 * open document, and reads such definitions back. One TemporaryRepositoryModel is shared by
 * FieldAssigningModel, which backs the template and field pages, and by RunProcessModel, which
 * backs the run page and produces the final definition array. The page list is built once and
 * cached. The parent-window methods and LoadCredential read the owner window from its first page,
 * so GetWizardStepsInternal must run before them.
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
internal class  AssignFieldsOpenDocStepModel :StepModelBase, ILoadCredential, IParentWindowProvider
{
List<WizardStep>_steps ;
TemporaryRepositoryModel _loginModel ;
FieldAssigningModel _fieldAssigningModel ;
ITokenProvider _tokenProvider ;
RunProcessModel _runProcessModel ;
 /// <summary>
 /// The repository model is given this instance, and the same repository object goes to both other
 /// models, so credentials stored by LoadCredential end up in the object they both hold.
 /// </summary>
 public AssignFieldsOpenDocStepModel (ITokenProvider tokenProvider ,IApplicationOptionProvider appOptions )
{
_tokenProvider =tokenProvider ;
_loginModel =new TemporaryRepositoryModel(this );
_fieldAssigningModel =new FieldAssigningModel(tokenProvider ,_loginModel ,false);
_runProcessModel =new RunProcessModel(tokenProvider ,_loginModel ,appOptions ,false);
}
protected override bool CheckLFCStepCompatibilityInternal (CALDADORStepDef []steps )
{
if (steps .Length ==0 )
return false ;

// Only the first definition's type decides the match. On a match the whole array goes to the
// field-assigning model before the run-process model checks it, so that model keeps the array even
// when the final check returns false.
if (BuiltInConstant .Convert (steps [0 ].Type )==CALDADORBuiltInStep .AssignFieldCurrentDoc)
_fieldAssigningModel .AssociatedSteps =steps ;
else
return false ;
return _runProcessModel .CheckCALDADORStepCompatibilityInternal (steps );
}
protected override List<WizardStep >GetWizardStepsInternal ()
{
// Pages and their view models are created on the first call and reused afterwards, so page state
// survives repeated calls.
if (_steps ==null )
{
_steps =new List<WizardStep>{new WizardStep (new CALDADORWizardAssignTemplatePageViewModel (_fieldAssigningModel ),typeof (CALDADORWizardAssignTemplatePageView)),new WizardStep (new CALDADORWizardAssignFieldPageViewModel (_fieldAssigningModel ,false ),typeof (CALDADORWizardAssignFieldPageView)),new WizardStep (new CALDADORWizardRunProcessPageViewModel (_runProcessModel ,this ),typeof (CALDADORWizardRunProcessPageView))};
// Providers are attached only after the pages exist, because GetParentWindow reads the first
// page's owner.
_loginModel .ParentWndProvider =this ;
_fieldAssigningModel .ParentWndProvider =this ;
}
return _steps ;
}
protected override CALDADORStepDef []ToLFCStepDefInternal ()
{
CALDADORStepDef step =new CALDADORStepDef();
step .Type =BuiltInConstant .Convert (CALDADORBuiltInStep .AssignFieldCurrentDoc );
// The mode is written as its integer value, and it decides which attributes follow.
// AssignNewTemplate adds NewTemplate and RemoveOldFields, NoTemplate adds neither, and any other
// mode adds only RemoveOldFields.
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .AssignTemplateMode ,Value =((int )_fieldAssigningModel .AssignTemplateValueMode ).ToString ()});
if (_fieldAssigningModel .AssignTemplateValueMode ==AssignTemplateMode.AssignNewTemplate )
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .NewTemplate ,Value =_fieldAssigningModel .TemplateName });
// XmlConvert writes the flag as lowercase "true" or "false".
if (_fieldAssigningModel .AssignTemplateValueMode !=AssignTemplateMode.NoTemplate )
step .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .RemoveOldFields ,Value =XmlConvert .ToString (_fieldAssigningModel .RemoveOriginalFields )});
var fieldList =new List<CALDADORElementDef>();
// Individual fields are emitted before template fields, each as one mapping element with a name
// and a value.
foreach (LFFieldValueMappingModel field in _fieldAssigningModel .SelectedIndividualFields )
{
CALDADORElementDef element =new CALDADORElementDef{Name =BuiltInConstant .LFFieldMapping};
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldName ,Value =field .FieldName });
element .Attributes .Add (new CALDADORAttributeDef{Name =BuiltInConstant .LFFieldValue ,Value =field .FieldValue });
// For useLFValue the mode is omitted, so that mapping has two attributes; any other mode adds a
// third holding the enum's integer.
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
// The finished step is passed to the run-process model in a one-element array, and that model's
// result is what this method returns.
return _runProcessModel .ToCALDADORStepDef (new CALDADORStepDef []{step });
}
#region ILoadCredential Members

public bool LoadCredential ()
{
// A fresh dialog view model is filled from the shared repository model; no password is copied into
// it.
var loginModel =new CALDADORLoginDialogWithServerRepoViewModel();
loginModel .RepositoryType =_loginModel .RepositoryType ;
loginModel .LFServer =_loginModel .Server ;
loginModel .Repository =_loginModel .Repository ;
loginModel .UseSSL =_loginModel .UseSSL ;
// Any auth type other than Windows or LFDS is shown as Obnevio.
if (_loginModel .AuthType ==AuthenticationType.Windows )
loginModel .AuthenticationType =CALDADORAuthType.Windows ;
else if (_loginModel .AuthType ==AuthenticationType.LFDS )
loginModel .AuthenticationType =CALDADORAuthType.LFDS ;
else
loginModel .AuthenticationType =CALDADORAuthType.Obnevio ;
loginModel .User =_loginModel .UserName ;
loginModel .LFDSAddress =_loginModel .LFDSAddress ;
loginModel .LFDSRealm =_loginModel .LFDSRealm ;
CALDADORLoginDialogWithServerRepo dialog =new CALDADORLoginDialogWithServerRepo(loginModel );
// The dialog owner is the first page's owner window, so the pages must already exist.
dialog .Owner =_steps [0 ].ViewModel .Context .Owner ;
var dialogResult =dialog .ShowDialog ();
// ShowDialog returns a nullable bool, so both false and null report failure and leave the
// repository model untouched.
if (dialogResult !=true )
return false ;
// Values are read back from the dialog's Model rather than from the local instance passed in.
loginModel =dialog .Model ;
_loginModel .RepositoryType =loginModel .RepositoryType ;
_loginModel .Server =loginModel .LFServer ;
_loginModel .Repository =loginModel .Repository ;
_loginModel .UseSSL =loginModel .UseSSL ;
// Obnevio maps back to Prompt, so a round trip never restores a previous non-Windows, non-LFDS
// auth type other than Prompt.
if (loginModel .AuthenticationType ==CALDADORAuthType.Windows )
_loginModel .AuthType =AuthenticationType.Windows ;
else if (loginModel .AuthenticationType ==CALDADORAuthType.LFDS )
_loginModel .AuthType =AuthenticationType.LFDS ;
else
_loginModel .AuthType =AuthenticationType.Prompt ;
_loginModel .UserName =loginModel .User ;
// The password flows only in this direction, from what the dialog returned.
_loginModel .Password =loginModel .Password ;
_loginModel .LFDSAddress =loginModel .LFDSAddress ;
_loginModel .LFDSRealm =loginModel .LFDSRealm ;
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
