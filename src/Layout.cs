/*
 * Describes one selectable screen layout: its label, description, preview picture, shown elements,
 * the side the presenter is on and whether slides are slanted. The constructor sets everything,
 * and private setters keep the values fixed afterwards.
 */
using System.Drawing;
using System.Xml.XPath;

namespace Presto
{    
    public class Layout
    {
        public string Label { get; private set; }
        public string Description { get; private set; }
        public Bitmap Picture { get; private set; }
        public ElementsType Elements { get; private set; }
        public bool PresenterOnLeft { get; private set; }
        public bool SlantSlides { get; private set; }

        public enum ElementsType { PresenterOnly, SlidesOnly, PresenterAndSlides };        

        public Layout(string label, string description, Bitmap picture,  ElementsType elements, bool presenter_on_left, bool slant_slides)
        {
            Label = label;
            Description = description;
            Picture = picture;
            Elements = elements;
            PresenterOnLeft = presenter_on_left;
            SlantSlides = slant_slides;
        }    
    }
}
