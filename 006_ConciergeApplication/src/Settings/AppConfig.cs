/*
 * Groups every settings section of the application into one object, and the constructor creates
 * each section with its own defaults, so none is null before loading. AppSettings serializes this
 * object when saving. After a save, AppSettings calls OnSave, which raises SettingsSaved with the
 * saved configuration as the argument.
 */
using System;
using Newtonsoft.Json;
using NorviVia;
using ConciergeDeskPhone;
using System.Windows;
using ConciergeDatabase;
using SoltedexLicense;

namespace ConciergeApplication.Settings
{
    public class AppConfig
    {
        #region Public Objects
        public event EventHandler<AppConfig> SettingsSaved;
        protected virtual void OnSettingsSaved(AppConfig e)
        {
            // Copying the delegate to a local first means the null check and the call see the same
            // delegate, even if a handler is removed in between.
            EventHandler<AppConfig> handler = SettingsSaved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Constructor
        public AppConfig()
        {

            DeskPhoneSettings = new DeskPhoneSettings();

            SipPhoneSettings = new SipSettings();

            Credentials = new Credentials();

            Layout = new Layout();

            Audio = new Audio();

            AlarmSettings = new AlarmControl();

            ConnectionStrings = new ConnectionStrings();
        }
        #endregion

        #region Internal Helpers
        internal void OnSave(AppConfig e)
        {
            OnSettingsSaved(e);
        }
        #endregion

        #region Properties
		public DeskPhoneSettings DeskPhoneSettings { get; set; }

        public SipSettings SipPhoneSettings { get; set; }

        public Credentials Credentials { get; set; }

        public Layout Layout { get; set; }

        public Audio Audio { get; set; }

        public AlarmControl AlarmSettings { get; set; }

        public ConnectionStrings ConnectionStrings { get; set; }
        #endregion
    }
}
