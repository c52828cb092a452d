using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.RepositoryAccess;
using Xunit;
using BindingFlags = System.Reflection.BindingFlags;

namespace System.Runtime.CompilerServices
{
    // net48 lacks the attribute; the compiler takes one the assembly declares.
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace ObnevioConnector.Tests
{
    /// <summary>The setup that tests share: settings, temp folders, the repository store, steps and flow runs.</summary>
    internal static class Test
    {
        /// <summary>Mono keeps the registry the program's settings use in a temp folder, set before any test runs.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "obnevio-test-registry"));

        internal static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obnevio-test-" + Guid.NewGuid().ToString("N"))).FullName;

        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>A PDF with a page per text (PdfPig), encrypted with the user password when one is given (PDFsharp).</summary>
        internal static void Pdf(string path, string password, params string[] pages)
        {
            var builder = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
            var font = builder.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.Helvetica);
            foreach (string text in pages)
                builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
            byte[] pdf = builder.Build();
            if (password == null)
            {
                File.WriteAllBytes(path, pdf);
                return;
            }
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                document.SecuritySettings.UserPassword = password;
                document.SecuritySettings.OwnerPassword = "owner " + password;
                document.Save(path);
            }
        }

        /// <summary>Makes a store named Repo in the folder the current one, filled by fill.</summary>
        internal static void SeedStore(string folder, Action<StoreData> fill)
        {
            RepositoryStore.Folder = folder;
            StoreData data = StoreData.CreateDefault();
            data.Name = "Repo";
            fill(data);
            RepositoryStore.Save(data);
        }

        internal static StoreUser WindowsUser(FeatureRights rights) => new StoreUser { Name = Environment.UserName, Rights = rights };

        internal static TemplateInfo Template(string name, params string[] fields)
        {
            var template = new TemplateInfo { Name = name };
            template.Members.AddRange(fields.Select(f => new TemplateField { Name = f }));
            return template;
        }

        internal static Session LogIn()
        {
            var session = new Session();
            session.LogIn(new RepositoryRegistration("localhost", "Repo", 0, 0));
            return session;
        }

        internal static LFCTokenValue Token(string name, params string[] values)
        {
            var token = new LFCTokenValue { Name = name };
            token.Value.AddRange(values);
            return token;
        }

        /// <summary>A step with attributes given as name, value, name, value ...</summary>
        internal static CALDADORStepDef Step(string type, params string[] attributes)
        {
            var step = new CALDADORStepDef { Type = type };
            step.Attributes.AddRange(Attributes(attributes));
            return step;
        }

        internal static CALDADORStepDef Step(CALDADORBuiltInStep type, params string[] attributes) => Step(BuiltInConstant.Convert(type), attributes);

        /// <summary>A step signed in to the repository stand-in with the Windows account.</summary>
        internal static CALDADORStepDef Connected(CALDADORBuiltInStep type, params string[] attributes) =>
            Step(type, new[] { "LFServer", "localhost", "LFRepository", "Repo", "WindowsAuth", "True" }.Concat(attributes).ToArray());

        internal static CALDADORStepDef With(this CALDADORStepDef step, string element, params string[] attributes)
        {
            var def = new CALDADORElementDef { Name = element };
            def.Attributes.AddRange(Attributes(attributes));
            step.Elements.Add(def);
            return step;
        }

        private static CALDADORAttributeDef[] Attributes(string[] pairs) =>
            Enumerable.Range(0, pairs.Length / 2).Select(i => new CALDADORAttributeDef { Name = pairs[2 * i], Value = pairs[2 * i + 1] }).ToArray();

        /// <summary>The context of a flow of the steps, without a UI dispatcher.</summary>
        internal static FlowContext Context(params CALDADORStepDef[] steps) => new FlowContext(new CALDADORFlowDef { Id = "flow-test", Name = "Test", Steps = steps.ToList() }, null);

        /// <summary>Runs the flow as MonitorService.CreateFlow does, without a UI dispatcher.</summary>
        internal static FlowContext Run(params CALDADORStepDef[] steps) => Run(Context(steps));

        internal static FlowContext Run(FlowContext context)
        {
            new Flow().Execute(context);
            Assert.True(SpinWait.SpinUntil(() => context.IsComplete, 30000));
            return context;
        }

        /// <summary>
        /// A MonitorService with the state its constructor sets for CreateFlow, the command line's run and the pending
        /// flows (the constructor starts window hooks and WPF parts that Mono lacks): the options, the running, pending
        /// and defined flows, the prompts, and a window manager that knows no window as the flows' window state provider.
        /// </summary>
        internal static MonitorService Service(MonitorServiceOptions options, IRequireUserInputHandler prompts)
        {
            var service = (MonitorService)FormatterServices.GetUninitializedObject(typeof(MonitorService));
            var windows = (StartingWindowManager)FormatterServices.GetUninitializedObject(typeof(StartingWindowManager));
            Set(windows, "_allDecoratedWindows", new ConcurrentDictionary<int, StartingWindow>());
            StartingWindowStateProviderFactory.Initial(windows);
            Set(service, "_options", options);
            Set(service, "_requireUserInputHandler", prompts);
            Set(service, "_decoratedWindowManager", windows);
            Set(service, "_runningFlows", new Dictionary<int, List<FlowContext>>());
            Set(service, "_pendingFlows", new ConcurrentDictionary<string, PendingFlowContext>());
            Set(service, "_allDefinedFlows", new ConcurrentDictionary<string, CALDADORFlowDef>());
            return service;
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        /// <summary>A field of the service, such as its running or pending flows.</summary>
        internal static T Field<T>(this MonitorService service, string field) =>
            (T)typeof(MonitorService).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
    }

    /// <summary>The prompts that a service asks its user for a follow-up flow, kept.</summary>
    internal sealed class Prompts : IRequireUserInputHandler
    {
        public readonly List<RequireUserContinueFlowEventsArgs> Requests = new List<RequireUserContinueFlowEventsArgs>();

        public Guid OnRequireUserInput(RequireUserContinueFlowEventsArgs args)
        {
            Requests.Add(args);
            return Guid.NewGuid();
        }

        public Guid OnRequireUserInput(RequireUserGrabControlEventsArgs args) => throw new NotSupportedException();

        public void RemoveRequireUserInput(Guid id) => throw new NotSupportedException();
    }

    /// <summary>A temp folder of its own for each test, deleted after it.</summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string Dir = Test.NewFolder();

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Answers the dialogs a flow opens (sign-in prompt with the given user, a one-box prompt
    /// such as a PDF's password with the next typed text, Yes/OK otherwise) and keeps their texts:
    /// a message box's text, a dialog's title, the lines of a report window.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly Thread _thread;
        private volatile bool _stop;
        public readonly List<string> Texts = new List<string>();

        public DialogAnswerer(string user = null, string password = null, params string[] typed)
        {
            var answers = new Queue<string>(typed);
            _thread = new Thread(() =>
            {
                var seen = new HashSet<Form>();
                while (!_stop)
                {
                    Thread.Sleep(100);
                    try
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            if (!form.Modal)
                            {
                                lock (Texts)
                                    Texts.AddRange(Controls(form).OfType<ListBox>().SelectMany(l => l.Items.Cast<object>()).Select(i => i.ToString()).Where(t => !Texts.Contains(t)));
                                continue;
                            }
                            if (!seen.Add(form))
                                continue;
                            System.Reflection.FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            lock (Texts)
                                Texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
                            form.BeginInvoke((Action)(() =>
                            {
                                var boxes = Controls(form).OfType<TextBox>().ToList();
                                if (boxes.Count == 2)
                                {
                                    boxes[0].Text = user;
                                    boxes[1].Text = password;
                                }
                                else if (boxes.Count == 1 && answers.Count > 0)
                                    boxes[0].Text = answers.Dequeue();
                                form.DialogResult = Controls(form).OfType<Button>().Any(b => b.DialogResult == DialogResult.Yes) || message != null ? DialogResult.Yes : DialogResult.OK;
                            }));
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The windows' thread changed a list of forms or lines meanwhile: it is read again on the next round.
                    }
                }
            });
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>Waits until a kept text matches (a report window shows its lines after the flow ends).</summary>
        public bool WaitFor(Func<string, bool> text) => SpinWait.SpinUntil(() => { lock (Texts) return Texts.Any(text); }, 10000);

        private static IEnumerable<System.Windows.Forms.Control> Controls(System.Windows.Forms.Control parent) =>
            parent.Controls.Cast<System.Windows.Forms.Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        public void Dispose()
        {
            _stop = true;
            _thread.Join();
        }
    }
}
