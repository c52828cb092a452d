/*
 * Keeps the address and database id of a repository reached through a URL, raising property-change
 * notifications when either changes. IsValid requires a non-empty address and a numeric id.
 * IsRepositoryChanged compares the current pair with the pair seen at its previous call and then
 * records the current one. InitializeFromStep splits a stored URL into its base address and id.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Services;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Wizard.Model
{
    class WLRepositoryModel : LFCNotifyPropertyChangedBase, IRepositoryProvider, ISearchSyntaxProvider, IInitializeFromStep
    {
        public event EventHandler<EventArgs> RepositoryChanged;
        /// <summary>
        /// Handlers added or removed through the interface are applied to the public
        /// RepositoryChanged event. A removal is ignored when no handler is attached.
        /// </summary>
        event EventHandler<EventArgs> IRepositoryProvider.RepositoryChanged
        {
            add
            {
                if (this.RepositoryChanged != null)
                {
                    lock (RepositoryChanged) RepositoryChanged += value;
                }
                else RepositoryChanged = value;
            }

            remove
            {
                if (this.RepositoryChanged != null)
                {
                    lock (RepositoryChanged) RepositoryChanged -= value;
                }
            }
        }

        /// <summary>
        /// Both values are fixed at false for this repository type.
        /// </summary>
        public bool SupportConnection { get { return false; } }
        public bool GerneralOptionsLoaded { get { return false; } }

        /// <summary>
        /// Backed by _is91OrLater, which the constructor sets to true, so new models start with
        /// this option on.
        /// </summary>
        public bool UseNewSearchSyntax
        {
            get => _is91OrLater;
            set
            {
                if (value == this._is91OrLater) return;
                this._is91OrLater = value;
                this.OnPropertyChanged(nameof(this.UseNewSearchSyntax));
            }
        }



        public string Url
        {
            get => _url;
            set
            {
                if (value == this._url) return;
                this._url = value;
                this.OnPropertyChanged(nameof(this.Url));
            }
        }

        public string DBID
        {
            get => _dbid;
            set
            {
                if (value == this._dbid) return;
                this._dbid = value;
                this.OnPropertyChanged(nameof(this.DBID));
            }
        }

        public bool IsValid
        {
            get
            {
                // The id must parse as an int. An empty id, such as the one GetDBId returns when
                // no dbid is found, makes the model invalid.
                if (!int.TryParse(this._dbid, out var dbid)) return false;
                if (string.IsNullOrEmpty(this._url)) return false;
                return true;
            }
        }
        public WLRepositoryModel()
        {
            this._is91OrLater = true;
        }
        private string _url;
        private string _dbid;
        private bool _is91OrLater;
        /// <summary>
        /// The current Url and DBID are saved whenever a difference is found. A second call with no
        /// edits in between returns false. The very first call returns true unless both values
        /// still equal the initial null.
        /// </summary>
        public bool IsRepositoryChanged()
        {
            if (!StringUtils.StringEqual(this.Url, this._lastUrl, true) ||
                !StringUtils.StringEqual(this.DBID, this._lastdbid, true))
            {
                this._lastUrl = this.Url;
                this._lastdbid = this.DBID;
                return true;
            }
            return false;
        }

        public AuthenticationType AuthType
        {
            get;set;
        }
        public void ClearSavedCredentials()
        {
            throw new NotImplementedException();
        }

        public void LoadGerneralOptions()
        {
            throw new NotImplementedException();
        }


        public ICollection<LFTemplateModel> GetAllTemplate()
        {
            throw new NotImplementedException();
        }

        public ICollection<LFFieldModel> GetAllFields()
        {
            throw new NotImplementedException();
        }

        public ICollection<LFVolumeModel> GetAllVolumes()
        {
            throw new NotImplementedException();
        }

        public LFCStepDef[] AssociatedSteps { get; set; }



        private string _lastUrl;
        private string _lastdbid;

        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Only the first step is read, so the array must hold at least one step. If several
            // Url attributes are present, the last one wins.
            LFCStepDef stepDef = steps[0];
            foreach (var attribute in stepDef.Attributes)
            {
                if (attribute.Name == BuiltInConstant.Url)
                {
                    this.Url = GetWLUrl(attribute.Value);
                    this.DBID = GetDBId(attribute.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// The input is cut at any "/search.aspx" and then at any "/index.aspx", ignoring case.
        /// "app/Search.aspx?dbid=12" becomes "app".
        /// </summary>
        private string GetWLUrl(string rawUrl)
        {
            var wlUrl = rawUrl;
            var suffixes = new string[2] { "/search.aspx", "/index.aspx" };
            foreach (var suffix in suffixes)
            {
                var pos = wlUrl.IndexOf(suffix, StringComparison.InvariantCultureIgnoreCase);
                if (pos >= 0)
                {
                    wlUrl = wlUrl.Substring(0, pos);
                }
            }
            return wlUrl;
        }

        private string GetDBId(string rawUrl)
        {
            // The pattern is case-sensitive and returns only the digits. "app/search.aspx?dbid=12"
            // gives "12", while "DBID=12" does not match and gives an empty string.
            var regex = new Regex("dbid=([0-9]+)");
            if (regex.IsMatch(rawUrl))
            {
                return regex.Match(rawUrl).Groups[1].Value;
            }
            return "";
        }
    }
}
