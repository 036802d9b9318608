/*
 * Turns the distance between a loudspeaker control and a dragged source into a 0 to 100 level for
 * a binding. The mouse position is mapped from the zoomed view back to unzoomed coordinates, the
 * centres of both boxes are compared, and the level falls linearly from 100 at zero distance to 0
 * at the radius.
 */
using System;
using System.Windows.Data;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    public class ConvertRadius : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            double newaudioviewactualheight = (double)values[8];
            double newaudioviewactualwidth = (double)values[7];
            double newzoom = (double)values[6];
            double speakertop = (double)values[5];
            double speakerleft = (double)values[4];
            double speakerwidth = (double)values[3] / newzoom;
            double speakerheight = (double)values[2] / newzoom;
            double sourcemousetop = (double)values[1];
            double sourcemouseleft = (double)values[0];
            LoudSpeaker currentspeaker = parameter as LoudSpeaker;

            // The radius is half the mean of the unzoomed width and height. For example, 40 by 60
            // gives 25.
            double radius = 0.25 * (speakerheight + speakerwidth);   // avg

            // The zoomed content is centred, so at zoom 0.5 in an 800-wide view it starts 200 in.
            double speakerbgleft = newaudioviewactualwidth * (1 - newzoom) / 2;
            double speakerbgtop = newaudioviewactualheight * (1 - newzoom) / 2;

            double thespeakerleft = (sourcemouseleft - speakerbgleft) / newzoom;
            double thespeakertop = (sourcemousetop - speakerbgtop) / newzoom;        

            double diffx = speakerleft + 0.5 * currentspeaker.ActualWidth - (thespeakerleft + 0.5 * speakerwidth);
            double diffy = speakertop + 0.5 * currentspeaker.ActualHeight - (thespeakertop + 0.5 * speakerheight);

            double len = Math.Sqrt((diffx * diffx) + (diffy * diffy));

            // With radius 25 and distance 5 the result is 80; beyond the radius it is 0.
            if (radius < len)
                return 0.0;
            else
                return 100.0 * (1 - (len / radius));
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }

    }
}
