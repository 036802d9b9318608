/*
 * Observable collection that the matrix view binds to, so crosspoints added here appear in the
 * list as they are added. AddCrosspoints appends a full grid to what is already there, without
 * clearing it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace obtaTra.Dialogs.MixerUI
{
    public class TheCrosspoints : ObservableCollection<Crosspoint>
    {
        public TheCrosspoints()
            : base()
        {
        }
        public void AddCrosspoints( Int32 iIn, Int32 iOut )
        {
            List<Color> ColorList = new List<Color>();
            ColorConverter conv = new ColorConverter();
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#780000" ) );
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#C00000" ) );
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#F23232" ) );
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#F77F7F" ) );
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#7FBF7F" ) );
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#A6D57F" ) );
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#3F8A00" ) );
            ColorList.Add( ( Color )ColorConverter.ConvertFromString( "#004000" ) );

            int i;
            int x = 0;
            // Outputs form the outer loop, so for 2 inputs and 2 outputs the order is (1,1),
            // (2,1), (1,2), (2,2). All crosspoints of one output share a single new black brush.
            for ( i = 1; i <= iOut; i++ )
            {
                if ( x >= ColorList.Count )
                    x = 0;
                Brush br = new SolidColorBrush( Colors.Black );
                for ( int y = 1; y <= iIn; y++ )
                {
                    Crosspoint cp = new Crosspoint( y, i, br );
                    this.Add( cp );
                }
                x++;
            }
        }
    }
}
