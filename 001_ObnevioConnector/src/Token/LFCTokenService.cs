/*
 * Declares how tokens are substituted: a context that supplies system properties and field values,
 * the two token formats, where a token's value comes from, and a delegate that turns a token name
 * into a definition.
 */
using System;
using System.Windows.Controls;

using Obnevio.Connector.Utils;
using Obnevio.Connector.Service;
using Obnevio.Connector.Models;
using Obnevio.RepositoryAccess;
using System.Windows.Interop;
using System.Web;
using Obnevio.Connector.Native;

namespace Obnevio.Connector.Token
{
    public interface ILFCTokenSubstitutionContext
    {
        Object GetSystemProperty(LFCSystemProperty systemProperty);

        LFCFieldValue GetFieldValue(String objectType, String fieldName);
    }

    public enum LFCTokenFormat
    {
        DollarSign,
        PercentSign
    }

    public enum LFCTokenSource
    {
        FixedString,
        SystemProperty,
        FixedTemplateField,
        VariableTemplateField,
        Delegate
    }

    /// <summary>
    /// The delegate also gets the current definition and returns a definition.
    /// </summary>
    public delegate LFCTokenDefinition ProcessTokenDelegate(string tokenName, ILFCTokenSubstitutionContext context, LFCTokenDefinition existingTokenDefinition);
}
