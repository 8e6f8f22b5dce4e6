/*
 * Offers two price tag types, ESL and TFT. The handler receives the chosen constant string, so
 * callers can compare it with PRICE_ESL or PRICE_TFT.
 */
using System;
using System.Collections.Generic;

namespace BraroZo.Dialogs
{
    public class PickerPriiceTypesDlg : PickerStringDlg
    {
        public const string PRICE_ESL = "ESL";
        public const string PRICE_TFT = "TFT";

        public PickerPriiceTypesDlg(EventHandler<string> onPriceSelHandler)
        {
            var li = new List<string>();
            li.Add(PRICE_ESL);
            li.Add(PRICE_TFT);

            Initialize(li, onPriceSelHandler);
        }
    }
}
