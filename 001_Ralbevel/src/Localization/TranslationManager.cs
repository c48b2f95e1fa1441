using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Translates through its provider into the current language, which is the UI culture of the
    /// thread.
    /// </summary>
    public class TranslationManager
    {
        // ------------------------------------------------------------------
        //Member Var
        private ITranslationProvider _translationProvider;

        public static readonly TranslationManager Instance = new TranslationManager();

        public event EventHandler LanguageChanged;

        public bool IsInDesignMode { get; set; }

        // ------------------------------------------------------------------
        private TranslationManager()
        {
        }

        // ------------------------------------------------------------------
        public ITranslationProvider TranslationProvider
        {
            get { return _translationProvider; }
            set
            {
                _translationProvider = value;
                // The language starts at the UI culture where the provider has it, else at the
                // provider's first language.
                if ( value.Languages.Count > 0 && !value.Languages.Contains( CurrentLanguage ) )
                {
                    Thread.CurrentThread.CurrentUICulture = value.Languages[0];
                }
            }
        }

        // ------------------------------------------------------------------
        public CultureInfo CurrentLanguage
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                if ( !value.Equals( Thread.CurrentThread.CurrentUICulture ) )
                {
                    Thread.CurrentThread.CurrentUICulture = value;
                    OnLanguageChanged();
                }
            }
        }

        // ------------------------------------------------------------------
        public IList<CultureInfo> Languages
        {
            get { return _translationProvider != null ? _translationProvider.Languages : new CultureInfo[0]; }
        }

        // ------------------------------------------------------------------
        /// <summary>
        /// A key that has no translation, or no provider yet (as in the designer), gives the key
        /// between exclamation marks.
        /// </summary>
        public object Translate( string key )
        {
            object translatedValue = _translationProvider != null ? _translationProvider.Translate( key ) : null;
            return translatedValue ?? string.Format( "!{0}!", key );
        }

        // ------------------------------------------------------------------
        public string GetString( string key )
        {
            return Translate( key ).ToString();
        }

        // ------------------------------------------------------------------
        private void OnLanguageChanged()
        {
            EventHandler handler = LanguageChanged;
            if ( handler != null )
            {
                handler( this, EventArgs.Empty );
            }
        }
    }
}
