/*
 * Provides BadColor, a fixed opaque color created anew on each read.
 */
using System.Drawing;

namespace Aldator.Connect.Common
{
	public class TFormatBase
	{

        public Color BadColor
        {
            get { return Color.FromArgb(247, 161, 161); }
        }
	}
}
