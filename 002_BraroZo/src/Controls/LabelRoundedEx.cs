/*
 * Preset LabelRounded variants: a filter-count badge with fixed colours and text, and two variants
 * that change only the side padding.
 */
using Xamarin.Forms;

namespace BraroZo.Controls
{
    public class LabelFilterQty : LabelRounded
    {
        public LabelFilterQty()
        {
            TextColor = BaseControl.EditColor;
            BackgroundColor = BaseControl.AlertColor;
            TextSizeIndex = 5;
            Text = "5";
        }
    }

    public class LabelRoundedEx : LabelRounded
    {
        protected override Thickness GetBorderData()
        {
            // Half the text size per side: a size of 20 gives (10, 0, 11, 0).
            return new Thickness(BaseControl.GetTextSizeByIndex(TextSizeIndex) / 2, 0, BaseControl.GetTextSizeByIndex(TextSizeIndex) / 2 + 1, 0);
        }
    }

    public class LabelRoundedExMax : LabelRounded
    {
        protected override Thickness GetBorderData()
        {
            return 0;
        }
    }
}
