/*
 * Named character lengths for the barcode kinds the app handles: weight, EAN, tobacco, shelf-life
 * and EGAIS codes. The class holds only constants, with no state or behaviour.
 */
namespace BraroZo
{
    public class BarcodeFormat
    {
        public const int Weight20Length = 20;
        public const int Weight18Length = 18;
        /// <summary>
        /// The weight part (5) and the key part (8) together take 13 of the 20 characters of
        /// Weight20Length.
        /// </summary>
        public const int Weight20WeightLength = 5;
        public const int Weight20KeyLength = 8;
        public const int EAN13Length = 13;
        public const int EAN8Length = 8;
        public const int WeightBarcodeLength = 12;
        public const int WeightBarcodeKeyLength = 7;
        /// <summary>
        /// The four tobacco block lengths rise 25, 29, 35, 41, and TobaccoItemLength shares the
        /// value 29 with TobaccoBlock2Length.
        /// </summary>
        public const int TobaccoBlock1Length = 25;
        public const int TobaccoBlock2Length = 29;
        public const int TobaccoBlock3Length = 35;
        public const int TobaccoBlock4Length = 41;
        public const int TobaccoItemLength = 29;
        public const int ShelfLifeLength = 24;
        public const int ShelfLifePartyLength = 29;
        public const int EgaisBox18Length = 18;
        public const int EgaisBox26Length = 26;
        public const int EgaisMarkLength = 150;
        public const int EgaisPdf417Length = 68;
    }
}
