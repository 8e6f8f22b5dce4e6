/*
 * Loads a picture from a web address into a bordered frame, and exposes the frame's border colour,
 * which starts out in the inactive colour.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    /// <summary>
    /// Карточка с картинкой
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardPicture: ContentView
    {
        #region [Property]
        public string PictureUri
        {
            set
            {
                var path = value.Replace(@"https:\", @"https://");
                // Downloaded images are cached for two days, and AspectFit below shows the whole
                // picture without cropping.
                this.pictureCtrl.Source = new UriImageSource
                {
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(2,0,0,0), // 2 days
                    Uri = new Uri(path),             
                };
                this.pictureCtrl.Aspect = Aspect.AspectFit;
            }

        } 
        #endregion
        #region [Свойства]

        public Color BorderColor { get => fBorder.BorderColor; set => fBorder.BorderColor = value; }
        #endregion
        /// <summary>
        /// Конструктор
        /// </summary>
        public CardPicture()
        {
            InitializeComponent();
            
            this.BorderColor = BaseControl.BorderNoActive;
        }

    }
}
