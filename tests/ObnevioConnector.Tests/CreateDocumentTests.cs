/*
 * Runs CreateDocument against the store that StoreTests provides, with a step whose folder path
 * and first field value use %(Customer), set to ACME. Each test expects a CALDADORServiceException
 * with a given error code, then loads the store again to check that nothing was left: no folder
 * after a missing template, no document after a field value of the wrong type.
 */
using System.Linq;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>CreateDocument as the import works call it, with the step's folder, template and field mappings.</summary>
    public class CreateDocumentTests : StoreTests
    {
        private static CALDADORStepDef Step(string template, string field, string value)
        {
            // After substitution the folder is \Deals\ACME\Q1; the first mapping always sets
            // Customer, the second sets the field under test.
            return Test.Step(null, BuiltInConstant.LFFolderPath, @"\Deals\%(Customer)\Q1", BuiltInConstant.LFTemplate, template)
                .With(BuiltInConstant.LFFieldMapping, BuiltInConstant.LFFieldName, "Customer", BuiltInConstant.LFFieldValue, "%(Customer)")
                .With(BuiltInConstant.LFFieldMapping, BuiltInConstant.LFFieldName, field, BuiltInConstant.LFFieldValue, value);
        }

        private static int Create(CALDADORStepDef step)
        {
            FlowContext context = Test.Context();
            context.AddOrUpdateToken("%(Customer)", Test.Token("%(Customer)", "ACME"));
            // The entry name "Invoice %(Customer)" becomes "Invoice ACME", the document path the
            // theory checks for.
            using (Session session = Test.LogIn())
            using (DocumentInfo document = new CreateDocument(step, session).CreateEntry(context, "Invoice %(Customer)", null))
                return document.Id;
        }

        [Fact]
        public void AMissingTemplateIsRefusedBeforeAnyFolderIsMade()
        {
            Assert.Equal(CALDADORServiceErrorCode.TemplateNotExisted, Assert.Throws<CALDADORServiceException>(() => Create(Step("Order", "Amount", "1"))).ErrorCode);
            // Not even \Deals\ACME exists, so the template was refused before any folder on the
            // path was made.
            Assert.Null(RepositoryStore.Load().Find(@"\Deals\ACME"));
        }

        /// <summary>FieldValuesInitializer refuses text in a number field and an integer out of its range; the new document is dropped.</summary>
        [Theory]
        [InlineData("Amount", "twelve")]
        [InlineData("Count", "65000")]
        public void AValueOfTheWrongTypeIsRefusedAndTheDocumentDropped(string field, string value)
        {
            Assert.Equal(CALDADORServiceErrorCode.InvalidFieldValue, Assert.Throws<CALDADORServiceException>(() => Create(Step("Invoice", field, value))).ErrorCode);
            Assert.Null(RepositoryStore.Load().Find(@"\Deals\ACME\Q1\Invoice ACME"));
        }
    }
}
