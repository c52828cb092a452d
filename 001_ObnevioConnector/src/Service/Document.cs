/*
 * Defines three flow steps that read their settings from a step definition when constructed and
 * act when Execute is called with the FlowContext. ExecuteProgram launches a configured program
 * and substitutes tokens from the context into its arguments. LoadSystemTokens wraps each child
 * element of its step in a LoadToken and runs them in order. Each LoadToken reads a system
 * property (currently the current Windows account name), optionally transforms it, and stores it
 * in the context as a named token. LoadToken also publishes static element definitions for its
 * built-in tokens.
 */
using Obnevio.Connector.Models;
using Obnevio.RepositoryAccess;
using Obnevio.Connector.Lib;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess.READefinitions;
using Obnevio.Connector.Lib.RepositoryUtils;
using Obnevio.DocumentServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Obnevio.Connector.Service
{
    class ExecuteProgram : IWork
    {
        public string Program { get; private set; }
        public string Arguments { get; private set; }

        /// <summary>
        /// Program is required, and a missing attribute throws here rather than at run time;
        /// Arguments is optional and stays null when absent. For each name, the first matching
        /// attribute wins.
        /// </summary>
        public ExecuteProgram(CALDADORStepDef step)
        {
            CALDADORAttributeDef program = step.Attributes.Find(r => r.Name == BuiltInConstant.Program);
            if (program == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.ProgramNotConfigured);
            this.Program = program.Value;
            CALDADORAttributeDef arguments = step.Attributes.Find(r => r.Name == BuiltInConstant.Arguments);
            if (arguments != null)
                this.Arguments = arguments.Value;
        }

        public string WorkName
        {
            get { return Properties.Resources.STR_RUNNING_APP; }
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ExecuteProgram");

        public bool Execute(FlowContext context)
        {
            log.Info("start");
            // Environment variables are expanded before the existence check, so a path such as
            // %SystemRoot%\notepad.exe is tested in its expanded form. A missing file throws
            // instead of making the step return false.
            string appResolved = Environment.ExpandEnvironmentVariables(Program);
            var appFile = new FileInfo(appResolved);
            if (!appFile.Exists)
            {
                throw new FileNotFoundException();
            }
            // Tokens from the flow context are substituted into the arguments only when arguments
            // are configured. The started process is not awaited, and the step reports success
            // once it is launched.
            if (string.IsNullOrEmpty(Arguments))
                System.Diagnostics.Process.Start(appFile.FullName);
            else
            {
                var tokenUtility = new TokenUtility(context, false);
                var tokenSubstituter = tokenUtility.TokenSubstituter;
                string arguments = CommandLineArgumentParser.ArgumentWithTokenParser.GetArgumentsWithTokenSubstituted(Arguments, tokenSubstituter);
                System.Diagnostics.Process.Start(appFile.FullName, arguments);
            }
            log.Info("end");
            return true;
        }
    }

    class LoadSystemTokens : IWork
    {
        private List<LoadToken> _tokens = new List<LoadToken>();

        public LoadSystemTokens(CALDADORStepDef step)
        {
            if (step.Elements != null && step.Elements.Count > 0)
            {
                foreach (var element in step.Elements)
                    _tokens.Add(new LoadToken(element));
            }
        }

        public string WorkName
        {
            get { return null; }
        }

        public bool Execute(FlowContext context)
        {
            // Tokens load in element order, and the first one returning false stops the rest and
            // fails the whole step.
            foreach (LoadToken loadToken in _tokens)
            {
                if (!loadToken.Execute(context))
                    return false;
            }
            return true;
        }
    }

    class LoadToken : IWork
    {
        public static Dictionary<CALDADORGlobalProperty, CALDADORTokenType> TOKENS = new Dictionary<CALDADORGlobalProperty, CALDADORTokenType>()
        {
            {CALDADORGlobalProperty.User, CALDADORTokenType.String}
        };

        /// <summary>
        /// Each entry pairs a property with the token name used in its element definition, the type
        /// that GetTokenType reports, and a value that is read once when the type is initialized.
        /// </summary>
        public static Tuple<CALDADORGlobalProperty, string, CALDADORTokenType, string>[] BuiltInTokens = new Tuple<CALDADORGlobalProperty, string, CALDADORTokenType, string>[]{
            new Tuple<CALDADORGlobalProperty, string, CALDADORTokenType, string>(CALDADORGlobalProperty.User, "CALDADORTokenWinAcct", CALDADORTokenType.String, System.Security.Principal.WindowsIdentity.GetCurrent().Name)
        };

        private static readonly List<CALDADORElementDef> ElementDefs = new List<CALDADORElementDef>();
        /// <summary>
        /// Field initializers run in textual order before this body, so BuiltInTokens and
        /// ElementDefs already exist here. Each built-in token becomes an element named
        /// "%(CALDADORTokenWinAcct)" with TokenProperty set to the enum name "User".
        /// </summary>
        static LoadToken()
        {
            foreach (var item in LoadToken.BuiltInTokens)
            {
                CALDADORElementDef elementDef = new CALDADORElementDef { Name = string.Format("%({0})", item.Item2) };
                elementDef.Attributes.Add(new CALDADORAttributeDef { Name = BuiltInConstant.TokenProperty, Value = Convert.ToString(item.Item1) });
                ElementDefs.Add(elementDef);
            }
        }
        public string TokenName { get; private set; }
        public CALDADORGlobalProperty Property { get; private set; }
        public IStringFunction Function { get; private set; }

        /// <summary>
        /// The TokenProperty attribute is parsed case-insensitively, so "user" maps to User. If the
        /// attribute is absent or does not parse, Property keeps its default value. Child elements
        /// may supply a string function that is applied to the value.
        /// </summary>
        public LoadToken(CALDADORElementDef tokenDef)
        {
            this.TokenName = tokenDef.Name;

            var property = tokenDef.Attributes.Find(r => r.Name == BuiltInConstant.TokenProperty);
            if (property != null)
            {
                CALDADORGlobalProperty tokenProperty;
                if (Enum.TryParse(property.Value, true, out tokenProperty))
                    Property = tokenProperty;
            }

            this.Function = StringManipulation.LoadFromChildren(tokenDef);
        }

        public static ICollection<CALDADORElementDef> GetElementDefs()
        {
            return ElementDefs;
        }

        /// <summary>
        /// Only User is handled: it reads the current Windows identity name on each call rather
        /// than from BuiltInTokens, and any other property throws NotSupportedException.
        /// </summary>
        string GetTokenValue(ILfLocale locale)
        {
            string tokenValue = string.Empty;

            switch (Property)
            {
                case CALDADORGlobalProperty.User:
                    {
                        var currentWindowsIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                        tokenValue = currentWindowsIdentity.Name;
                    }
                    break;
                default:
                    throw new NotSupportedException("globalProperty");
            }

            if (this.Function != null)
                tokenValue = this.Function.Call(tokenValue);
            return tokenValue;
        }

        /// <summary>
        /// Looks the property up in BuiltInTokens and falls back to String when there is no entry.
        /// </summary>
        private CALDADORTokenType GetTokenType(CALDADORGlobalProperty property)
        {
            foreach(var item in BuiltInTokens)
            {
                if(item.Item1 == property)
                {
                    return item.Item3;
                }
            }

            return CALDADORTokenType.String;
        }

        public string WorkName
        {
            get { return String.Empty; }
        }

        public bool Execute(FlowContext context)
        {
            // A nameless token or an Unknown property is skipped and still counts as success.
            if (string.IsNullOrEmpty(TokenName) || Property == CALDADORGlobalProperty.Unknown)
                return true;

            if (Property == CALDADORGlobalProperty.User)
            {
                using (var locale = new OfflineLocale())
                {
                    CALDADORTokenValue tokenValue;
                    // An existing token with this name is reused, so its Value list keeps earlier
                    // entries and gains one more on each run. Name and Type are overwritten before
                    // the token is written back.
                    if (!context.TryGetToken(TokenName, out tokenValue))
                        tokenValue = new CALDADORTokenValue();

                    tokenValue.Name = TokenName;
                    tokenValue.Type = GetTokenType(Property);
                    tokenValue.Value.Add(GetTokenValue(locale));
                    context.AddOrUpdateToken(tokenValue.Name, tokenValue);
                }
            }
            return true;
        }
    }
}
