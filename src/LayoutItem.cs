/*
 * Pairs a Layout with the effect used to switch to it; unlike Layout, both properties can be
 * reassigned after construction.
 */
namespace Presto
{   
    //Layouts are applied as transitions or cuts
    public class LayoutItem
    {   
        public enum LayoutEffect { Transition, Cut };

        public Layout Layout { get; set; }
        public LayoutEffect Effect { get; set; }

        public LayoutItem(LayoutEffect effect, Layout layout)
        {
            Effect = effect;
            this.Layout = layout;
        }        
    }
}
