/*
 * Lets XAML refer to a translation key through a markup extension. On each use it records whether
 * the WPF designer is running into the translation manager's IsInDesignMode flag. It then binds to
 * the Value property of a new TranslationData for the key and returns what that binding provides.
 * The design-mode flag comes from the default metadata of IsInDesignModeProperty, and the XML
 * resource reader later reads the same flag to choose its translation folder.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;
using System.ComponentModel;

namespace Ralbevel.Localization
{
    /// <summary>
    /// TranslateExtension provides XAML localization
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        // ------------------------------------------------------------------
        //Member Var
        private string _key;

        // ------------------------------------------------------------------
        public TranslateExtension( string key )
        {
            // ConstructorArgument on Key maps this parameter, so XAML can pass the key
            // positionally or as Key=.
            _key = key;
        }

        // ------------------------------------------------------------------
        [ConstructorArgument( "key" )]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        // ------------------------------------------------------------------
        public override object ProvideValue( IServiceProvider serviceProvider )
        {
            // Verify that we are in design mode
            if ( !(Boolean)DesignerProperties.IsInDesignModeProperty.GetMetadata( typeof( DependencyObject ) ).DefaultValue )
            {
                // No
                TranslationManager.Instance.IsInDesignMode = false;
            }
            else
            {
                // Yes
                TranslationManager.Instance.IsInDesignMode = true;
            }

            // Create bind object
            var binding = new Binding( "Value" )
            {
                Source = new TranslationData( _key )
            };

            // Return translation 
            return binding.ProvideValue( serviceProvider );
        }
    }
}
