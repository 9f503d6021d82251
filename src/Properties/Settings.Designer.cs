namespace FTM.Research.Properties {
    using System;
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14" +
        ".0.0.0")]
    [global::System.Configuration.SettingsGroupName("Research.Settings")]
    [global::System.Configuration.SettingsProviderAttribute(typeof(global::FTM.Shared.FtmSettingsProvider))]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsBottomPanelOpen {
            get {
                return ((bool)(this["IsBottomPanelOpen"]));
            }
            set {
                this["IsBottomPanelOpen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int BottomPanelPanelSize {
            get {
                return ((int)(this["BottomPanelPanelSize"]));
            }
            set {
                this["BottomPanelPanelSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsLocationIndexOpen {
            get {
                return ((bool)(this["IsLocationIndexOpen"]));
            }
            set {
                this["IsLocationIndexOpen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public int LocationIndexSplitDistance {
            get {
                return ((int)(this["LocationIndexSplitDistance"]));
            }
            set {
                this["LocationIndexSplitDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.ArrayList PersonalFavoriteSites {
            get {
                return ((global::System.Collections.ArrayList)(this["PersonalFavoriteSites"]));
            }
            set {
                this["PersonalFavoriteSites"] = value;
            }
        }
        
        public System.Collections.Generic.List<FavoriteSite> GetPersonalFavoriteSites() {
            System.Collections.Generic.List<FavoriteSite> personalFavorites = null;
            var favorites = PersonalFavoriteSites;
            if (favorites != null) {
                personalFavorites = new System.Collections.Generic.List<FavoriteSite>();
                var converter = new FavoriteSiteConverter();
                foreach (var fav in favorites) {
                    try {
                        var site = (FavoriteSite) converter.ConvertFrom(fav);
                        personalFavorites.Add(site);
                    }
                    catch{}
                }
            }
            return personalFavorites;
        }
        
        public void SetPersonalFavoriteSites(System.Collections.Generic.List<FavoriteSite> newFavs, bool append) {
            if(newFavs != null && newFavs.Count > 0) {
                System.Collections.ArrayList favList = append ? PersonalFavoriteSites : null;
                if (favList == null)
                    favList = new System.Collections.ArrayList(newFavs.Count);
                var existingItems = new System.Collections.Generic.List<string>();
                if (append && favList.Count > 0) {
                    foreach (var fav in favList) {
                        var item = fav as string;
                        if (!string.IsNullOrEmpty(item) && !existingItems.Contains(item))
                            existingItems.Add(item);
                    }
                }
                var converter = new FavoriteSiteConverter();
                foreach (var site in newFavs) {
                    try {
                        var fav = (string) converter.ConvertTo(site, typeof (string));
                        if (!append || !existingItems.Contains(fav))
                            favList.Add(fav);
                    }
                    catch (Exception) {
                    }
                }
                PersonalFavoriteSites = favList;
                try {
                    Save();
                }
                catch (Exception) { }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SortFavorites {
            get {
                return ((bool)(this["SortFavorites"]));
            }
            set {
                this["SortFavorites"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int BrowserFontSize {
            get {
                return ((int)(this["BrowserFontSize"]));
            }
            set {
                this["BrowserFontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowWebMergeIntro {
            get {
                return ((bool)(this["ShowWebMergeIntro"]));
            }
            set {
                this["ShowWebMergeIntro"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100000")]
        public int SearchServiceTimeout {
            get {
                return ((int)(this["SearchServiceTimeout"]));
            }
        }

        public Settings()
        {
            System.Windows.Forms.Application.ApplicationExit += Application_ApplicationExit;
        }

        void Application_ApplicationExit(object sender, EventArgs e)
        {
            var settingsSaveMutex = new System.Threading.Mutex(false, "SettingsSave");
            settingsSaveMutex.WaitOne();
            try
            {
                Save();
            }
            catch (Exception)
            {
            }
            finally
            {
                settingsSaveMutex.ReleaseMutex();
            }
        }

        public void PostUpgrade()
        {
            if (!string.IsNullOrEmpty(Resources.WebFavorites))
            {
                var favs = Resources.WebFavorites.Split(new[] {"\r\n"}, StringSplitOptions.None);
                foreach (var fav in favs) {
                    if (!string.IsNullOrEmpty(fav))
                    {
                        if (PersonalFavoriteSites == null)
                            PersonalFavoriteSites = new System.Collections.ArrayList();
                        if(!PersonalFavoriteSites.Contains(fav))
                            PersonalFavoriteSites.Add(fav);
                    }
                }
                Save();
            }
        }
    }
}
