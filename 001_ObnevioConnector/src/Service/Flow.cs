/*
 * Builds a flow's works and runs them one by one on a background STA thread: the pre-works for the
 * definition, then each step's works in step order, then the post-works. Before each work it
 * checks for forced termination and shows the work's name on the loading mark. The first failing
 * work ends the run. The outcome reaches the caller only through the context, where RunSuccess and
 * then IsComplete are set once the run ends, however it ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Runs a flow: the works of WorkFactory for its definition, one after the other, on a thread
    /// of its own, until one fails or the flow is terminated.
    /// </summary>
    public class Flow
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.Flow");

        /// <summary>
        /// Returns at once; the context reports IsComplete and RunSuccess when the flow ends.
        /// </summary>
        public void Execute(FlowContext context)
        {
            Thread thread = new Thread(() => Run(context));
            thread.Name = "Flow " + context.FlowId;
            // Being a background thread, a running flow does not keep the process alive when it
            // exits.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void Run(FlowContext context)
        {
            log.InfoFormat("flow {0} starts", context.FlowId);
            bool success = false;
            try
            {
                if (context.LoadingMaskProvider != null)
                    context.LoadingMaskProvider.ShowLoadingMark(context.SourceWindow);

                CALDADORFlowDef flowDef = context.GetFlowDefinition();
                List<IWork> works = new List<IWork>(WorkFactory.CreatePreWork(context, flowDef));
                foreach (CALDADORStepDef step in flowDef.Steps)
                    works.AddRange(WorkFactory.CreateWork(context, step));
                works.AddRange(WorkFactory.CreatePostWork(context));

                bool completed = true;
                foreach (IWork work in works)
                {
                    if (context.IsForceTerminated)
                        break;
                    if (!string.IsNullOrEmpty(work.WorkName))
                        context.UpdateLoadingMark(work.WorkName);
                    if (!work.Execute(context))
                    {
                        log.InfoFormat("flow {0} stops after {1}", context.FlowId, work.GetType().Name);
                        completed = false;
                        break;
                    }
                }
                // Termination during the last work still counts as failure, even though the loop
                // ran to its end.
                success = completed && !context.IsForceTerminated;
            }
            catch (CALDADORFlowBreakException)
            {
                // A break stops the flow without showing a message, and success stays false.
                log.InfoFormat("flow {0} breaks", context.FlowId);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("flow {0} fails", context.FlowId), ex);
                // A terminated flow only logs the error. The message is queued asynchronously, so
                // this thread does not wait for the user to close it.
                if (!context.IsForceTerminated)
                    context.InvokeOnUIThread(() => MessageBoxUtil.ShowException(context.ContextWindow, ex), true);
            }
            finally
            {
                // RunSuccess is set before IsComplete, so anyone who sees IsComplete already reads
                // the final result.
                context.HideLoadingMark();
                context.RunSuccess = success;
                context.IsComplete = true;
                log.InfoFormat("flow {0} ends, success {1}", context.FlowId, success);
            }
        }
    }
}
