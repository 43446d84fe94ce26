/*
 * WPF one-way converter that turns a code string into an icon bitmap loaded from the assembly's
 * Images resources through pack URIs. The match ignores case: "released" becomes "RELEASED" and
 * loads RELEASED.jpg. P, A and D pick the .SLDPRT, .SLDASM and .SLDDRW bitmaps, and BEING_MODIFIED
 * uses CHECKED_OUT.jpg. Unknown codes and any exception both return null, so the binding shows no
 * image.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ClearDirtyRevFlag.View.ClearFlag
{
    public class StringToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value fails in ToString and a missing resource fails at EndInit; the catch
            // returns null for both.
            try
            {
                BitmapImage bitmapImage = new BitmapImage();                

                // UriSource may only be set between BeginInit and EndInit, so each case assigns it
                // in between.
                bitmapImage.BeginInit();
                switch (value.ToString().ToUpper())
                {
                    case "P":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDPRT.BMP", UriKind.Absolute);
                        break;
                    case "A":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDASM.BMP", UriKind.Absolute);
                        break;
                    case "D":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDDRW.BMP", UriKind.Absolute);
                        break;
                    case "NEW":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/NEW.jpg", UriKind.Absolute);
                        break;
                    case "BEING_MODIFIED":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/CHECKED_OUT.jpg", UriKind.Absolute);
                        break;
                    case "CHECKED_IN":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/CHECKED_IN.jpg", UriKind.Absolute);
                        break;
                    case "RELEASED":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/RELEASED.jpg", UriKind.Absolute);
                        break;
                    case "OBSOLETE":
                        bitmapImage.UriSource = new Uri(@"pack://application:,,,/ClearDirtyRevFlag.View;component/Images/OBSOLETE.jpg", UriKind.Absolute);
                        break;
                    default:
                        // An unknown code leaves the bitmap uninitialised, but it is discarded.
                        return null;
                }

                bitmapImage.EndInit();

                    
                return bitmapImage;


            }
            catch (Exception)
            {
                //returning null intentionaly
                return null;
            }  
            
        }

        /// <summary>
        /// Returns null because the conversion is only used one way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
