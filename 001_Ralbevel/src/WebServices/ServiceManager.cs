/*
 * A process-wide singleton that fetches the service, upgrade or plugin notifier URL on a
 * BackgroundWorker and opens any http or ftp result in a WebWindow. The model set by Init decides
 * whether RegSys4 or RegSys (with the demo and trial day limits) does the lookup. Requests made
 * while the worker is busy are queued without duplicates. The completion handler starts the next
 * one, so only one lookup runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using Ralbevel.WebServices;
using SyreFenAssembly = Ralbevel.ApplicationAssembly.SyreFenAssembly;
using System.Diagnostics;

namespace Ralbevel.WebServices
{
    class ServiceManager
    {
        private BackgroundWorker requestBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Holds boxed values of either NotifierType enum. Contains uses Equals, which also
        /// compares types, so a RegSys4 SERVICE and a RegSys SERVICE are distinct entries.
        /// </summary>
        private Queue requestQueue = new Queue();
        private RegSys mainRegSys;
        private RegSys4 regSys4;
        public SyreFenAssembly.EMREGSYSMODEL emRegSysModel;
        private int maxDemoDays;
        private int maxTrialDays;

        public static readonly ServiceManager Instance = new ServiceManager();

        private ServiceManager()
        {
            requestBackgroundWorker.DoWork += new DoWorkEventHandler(requestBackgroundWorker_DoWork);
            requestBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(requestBackgroundWorker_RunWorkerCompleted);
        }

        public bool Init(int iMaxDemoDays, int iMaxTrialDays, SyreFenAssembly.EMREGSYSMODEL emRegSysModel)
        {
            this.emRegSysModel = emRegSysModel;
            this.maxDemoDays = iMaxDemoDays;
            this.maxTrialDays = iMaxTrialDays;
            return true;
        }

        /// <summary>
        /// The overload is chosen by the same model check that DoWork later uses to cast the
        /// argument.
        /// </summary>
        public void CheckForService()
        {
            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                RunService(RegSys4.NotifierType.SERVICE);
            }
            else
            {
                RunService(RegSys.NotifierType.SERVICE);
            }
        }

        public void CheckForUpgrade()
        {
            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                RunService(RegSys4.NotifierType.UPGRADE);
            }
            else
            {
                RunService(RegSys.NotifierType.UPGRADE);
            }
        }

        public void CheckForPlugin()
        {
            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                RunService(RegSys4.NotifierType.PLUGIN);
            }
            else
            {
                RunService(RegSys.NotifierType.PLUGIN);
            }
        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while the worker is busy, so a busy
        /// worker gets the request queued instead (unless it is already pending).
        /// </summary>
        public void RunService(RegSys.NotifierType type)
        {
            if (requestBackgroundWorker.IsBusy)
            {
                if (!requestQueue.Contains(type))
                {
                    requestQueue.Enqueue(type);
                }
            }
            else
            {
                requestBackgroundWorker.RunWorkerAsync(type);
            }
        }

        /// <summary>
        /// Same queueing rule as the RegSys overload, for RegSys4 notifier types.
        /// </summary>
        public void RunService(RegSys4.NotifierType type)
        {
            if (requestBackgroundWorker.IsBusy)
            {
                if (!requestQueue.Contains(type))
                {
                    requestQueue.Enqueue(type);
                }
            }
            else
            {
                requestBackgroundWorker.RunWorkerAsync(type);
            }
        }

        /// <summary>
        /// Runs on a worker thread and creates a fresh registration object for each request. A
        /// RegSys4Exception becomes an empty result, which the completion handler ignores. Other
        /// exceptions, such as a failed RegSys4 constructor, reach the handler through e.Error.
        /// </summary>
        private void requestBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                using (regSys4 = new RegSys4())
                {
                    try
                    {
                        switch ((RegSys4.NotifierType)e.Argument)
                        {
                            case RegSys4.NotifierType.SERVICE:
                                {
                                    e.Result = regSys4.GetServiceNotifier();
                                    break;
                                }
                            case RegSys4.NotifierType.UPGRADE:
                                {
                                    e.Result = regSys4.GetUpgradeNotifier();
                                    break;
                                }
                            case RegSys4.NotifierType.PLUGIN:
                                {
                                    e.Result = regSys4.GetPluginNotifier();
                                    break;
                                }
                        }
                    }
                    catch (RegSys4Exception)
                    {
                        e.Result = "";
                    }
                }
            }
            else
            {
                using (mainRegSys = new RegSys(maxDemoDays, maxTrialDays))
                {
                    switch ((RegSys.NotifierType)e.Argument)
                    {
                        case RegSys.NotifierType.SERVICE:
                            {
                                e.Result = mainRegSys.ServiceNotifierUrl;
                                break;
                            }
                        case RegSys.NotifierType.UPGRADE:
                            {
                                e.Result = mainRegSys.UpgradeNotifierUrl;
                                break;
                            }
                        case RegSys.NotifierType.PLUGIN:
                            {
                                e.Result = mainRegSys.PluginNotifierUrl;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Only results starting with "http" or "ftp" (which also covers https) are shown. After
        /// that the next queued request is started; IsBusy is already false when this event is
        /// raised, so RunWorkerAsync does not throw.
        /// </summary>
        void requestBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Trace.WriteLine(e.Error.Message);
            }
            
            // When DoWork threw, reading e.Result would rethrow that error, so it is not read.
            string url = e.Error == null ? e.Result as string : null;
            if (!string.IsNullOrEmpty(url))
            {
                if (url.StartsWith("http") || url.StartsWith("ftp"))
                {
                    WebWindow webWin = new WebWindow();
                    webWin.ShowDialog(url);
                }
                else
                {
                    Trace.WriteLine("no valid url found", "Ralbevel.Common.ServiceManager");                        
                }
            }

            if (requestQueue.Count > 0)
            {
                requestBackgroundWorker.RunWorkerAsync(requestQueue.Dequeue());
            }
        }
    }
}
