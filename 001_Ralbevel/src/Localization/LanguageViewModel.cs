/*
 * Exposes the translation manager's language list as a WPF collection view whose current item
 * starts at the active culture. Selecting another item writes that culture back to the manager.
 */
using System.ComponentModel;
using System.Windows.Data;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Language View model
    /// </summary>
    public class LanguageViewModel
    {
        public ICollectionView Languages { get; private set; }

        public LanguageViewModel()
        {
            Languages = CollectionViewSource.GetDefaultView( TranslationManager.Instance.Languages );
            Languages.MoveCurrentTo( TranslationManager.Instance.CurrentLanguage );
            // The handler is attached only after MoveCurrentTo, so positioning the view at
            // start-up does not write the culture back to the manager.
            Languages.CurrentChanged += ( s, e ) =>
                      {
                          TranslationManager.Instance.CurrentLanguage =
                          (System.Globalization.CultureInfo)Languages.CurrentItem;
                      };
        }
    }
}
