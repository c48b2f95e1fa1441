using System.ComponentModel;

namespace Ralbevel.Localization
{
    /// <summary>
    /// The binding source of TranslateExtension: Value is the key's text in the current language
    /// and is announced again after each language change.
    /// </summary>
    public class TranslationData : INotifyPropertyChanged
    {
        // ------------------------------------------------------------------
        //Member Var
        private readonly string _key;

        public event PropertyChangedEventHandler PropertyChanged;

        // ------------------------------------------------------------------
        public TranslationData( string key )
        {
            _key = key;
            TranslationManager.Instance.LanguageChanged += ( s, e ) =>
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if ( handler != null )
                {
                    handler( this, new PropertyChangedEventArgs( "Value" ) );
                }
            };
        }

        // ------------------------------------------------------------------
        public object Value
        {
            get { return TranslationManager.Instance.Translate( _key ); }
        }
    }
}
