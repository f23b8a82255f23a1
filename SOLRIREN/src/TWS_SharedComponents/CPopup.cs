/*
 * Shows a content element as a modal popup over a Grid found from Parent: a gray mask fades in to
 * half opacity, and then the content scales up from its centre. Close reverses this: the content
 * shrinks, then the mask fades out, and both are removed from the grid. GetRootGrid finds the host
 * grid for both Show and Close. It is either Parent itself or, with IsAllModalWindow set, the Grid
 * held as the content of the topmost element above Parent.
 */
namespace TWS_SharedComponents
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    public class CPopUp
    {
        /// <summary>
        /// Dim layer placed over the whole host grid; it starts fully transparent, so it appears
        /// only through the fade animations.
        /// </summary>
        private System.Windows.Shapes.Rectangle maskRectangle = new System.Windows.Shapes.Rectangle {
            Fill = new SolidColorBrush(System.Windows.Media.Colors.DarkGray),
            Opacity = 0
        };
        private bool isAllModalWindow;

        public FrameworkElement Parent { get; set; }
        public FrameworkElement Content { get; set; }
        public double Top { get; set; }
        /// <summary>
        /// Set true only when Show finds a grid. Close clears it at once, while removal from the
        /// grid finishes only after both of its animations end.
        /// </summary>
        public bool isOpen = false;
        public bool IsAllModalWindow
        {
            get { return this.isAllModalWindow; }
            set { this.isAllModalWindow = value; }
        }
        /// <summary>
        /// The default content is a test button that closes the popup; callers assign Content
        /// before calling Show.
        /// </summary>
        public CPopUp()
        {
            var button = new System.Windows.Controls.Button { Width = 100, Height = 200,Content="I am the popup!"};

            button.Click+= (sender,e) =>{
                this.Close();
            };

            this.Content =button;
        }

        public void Show(){
            var grid = this.GetRootGrid();

            if(grid!=null){
                // Only To is set, so the fade starts from the mask's current opacity, which is 0
                // on a freshly built popup.
                var fadeIn = new DoubleAnimation { To = 0.5,Duration=new Duration(TimeSpan.FromSeconds(0.1)) };
                var storyboard = new Storyboard();
                storyboard.Children.Add(fadeIn);
                // Spanning every column and row lets the mask cover the whole grid rather than
                // only cell 0,0; a grid with no definitions has a single cell anyway.
                if (grid.ColumnDefinitions.Count > 0)
                {
                    Grid.SetColumnSpan(this.maskRectangle, grid.ColumnDefinitions.Count);
                }
                if(grid.RowDefinitions.Count>0){
                    Grid.SetRowSpan(this.maskRectangle, grid.RowDefinitions.Count);
                }

                Storyboard.SetTarget(fadeIn, this.maskRectangle);
                Storyboard.SetTargetProperty(fadeIn, new PropertyPath("(Opacity)"));

                // The content is added to the grid only after the mask fade finishes, about 0.1 s
                // after Show.
                storyboard.Completed+=(sender,e) => {
                    
                    if (grid.ColumnDefinitions.Count > 0)
                    {
                        Grid.SetColumnSpan(this.Content, grid.ColumnDefinitions.Count);
                    }
                    if(grid.RowDefinitions.Count>0){
                        Grid.SetRowSpan(this.Content, grid.RowDefinitions.Count);
                    }
                    // Scale starts at 0, so the content is invisible when added and grows in
                    // through the animation below.
                    var scaleTransform = new ScaleTransform
                    {
                        ScaleX = 0,
                        ScaleY = 0
                    };
                     // A NaN (auto) or zero width falls back to a fixed centre of 50; for example,
                     // Width 300 gives CenterX 150, so scaling grows from the middle.
                     if (double.IsNaN(this.Content.Width) || this.Content.Width == 0)
                    {
                        scaleTransform.CenterX = 50;
                    }
                    else
                    {
                        scaleTransform.CenterX = this.Content.Width / 2;
                    }

                    if (double.IsNaN(this.Content.Height) || this.Content.Height == 0)
                    {
                        scaleTransform.CenterY = 50;
                    }
                    else
                    {
                        scaleTransform.CenterY = this.Content.Height / 2;
                    }

                    this.Content.RenderTransform = scaleTransform;
                    this.Content.HorizontalAlignment = HorizontalAlignment.Center;
                    // Top of 0 or NaN centres the popup vertically. Otherwise Top is used as a top
                    // margin: for Top 80 the content is pinned 80 units below the grid's top edge,
                    // with 20 units on each side.
                    if(double.IsNaN(this.Top)||this.Top==0){
                        this.Content.VerticalAlignment = VerticalAlignment.Center;
                        this.Content.Margin = new Thickness(20,0,20,0);
                    }
                    else 
                    {
                        this.Content.VerticalAlignment = VerticalAlignment.Top;
                        this.Content.Margin = new Thickness(20,this.Top,20,0);
                    }

                    grid.Children.Add(this.Content);
                    
                    var scaleStoryboard = new Storyboard();
                    var scaleXFade = new DoubleAnimation {To=1, Duration=TimeSpan.FromSeconds(0.15)};
                    scaleStoryboard.Children.Add(scaleXFade);
                    Storyboard.SetTarget(scaleXFade, this.Content);
                    Storyboard.SetTargetProperty(scaleXFade, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));

                    var scaleYFade = new DoubleAnimation {To=1, Duration=TimeSpan.FromSeconds(0.15)};
                    scaleStoryboard.Children.Add(scaleYFade);
                    Storyboard.SetTarget(scaleYFade, this.Content);
                    Storyboard.SetTargetProperty(scaleYFade, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));

                    scaleStoryboard.Begin();
                };
                
                // The storyboard starts before the mask is added to the grid; both happen in the
                // same call, so the animation acts on the mask once it is shown.
                storyboard.Begin();
                grid.Children.Add(this.maskRectangle);
                isOpen = true;
            }
        }

        public void Close()
        {
            var grid = this.GetRootGrid();
            if(grid!=null){
                var scaleTransform = new ScaleTransform
                {
                    ScaleX = 1,
                    ScaleY = 1
                };
                // Uses the same centre rule as Show, so the content shrinks toward the point it
                // grew from.
                if (double.IsNaN(this.Content.Width) || this.Content.Width == 0)
                {
                    scaleTransform.CenterX = 50;
                }
                else
                {
                    scaleTransform.CenterX = this.Content.Width / 2;
                }

                if (double.IsNaN(this.Content.Height) || this.Content.Height == 0)
                {
                    scaleTransform.CenterY = 50;
                }
                else
                {
                    scaleTransform.CenterY = this.Content.Height / 2;
                }

                // A fresh transform at scale 1 replaces the one left by Show, and the animations
                // below run from that value.
                this.Content.RenderTransform = scaleTransform;
                var storyboard = new Storyboard();
                // X shrinks over 0.2 s and Y over 0.15 s. Completed fires once the longer of the
                // two has run, about 0.2 s.
                var scaleXFade = new DoubleAnimation {To=0, Duration=TimeSpan.FromSeconds(0.2)};
                storyboard.Children.Add(scaleXFade);
                Storyboard.SetTarget(scaleXFade, this.Content);
                Storyboard.SetTargetProperty(scaleXFade, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));

                var scaleYFade = new DoubleAnimation {To=0, Duration=TimeSpan.FromSeconds(0.15)};
                storyboard.Children.Add(scaleYFade);
                Storyboard.SetTarget(scaleYFade, this.Content);
                Storyboard.SetTargetProperty(scaleYFade, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));

                storyboard.Completed+=(sender,e) =>{
                    // From 0.5 matches the opacity Show fades the mask to.
                    var opacityFade = new DoubleAnimation {From=0.5, To=0, Duration=TimeSpan.FromSeconds(0.2)};
                    var fadeStoryboard = new Storyboard();
                    fadeStoryboard.Children.Add(opacityFade);
                    Storyboard.SetTarget(opacityFade, this.maskRectangle);
                    Storyboard.SetTargetProperty(opacityFade, new PropertyPath("(Opacity)"));
                    // Both elements leave the grid only after the mask fade ends, about 0.4 s
                    // after Close is called.
                    fadeStoryboard.Completed+= (s1,e1) =>{
                        grid.Children.Remove(this.maskRectangle);
                        grid.Children.Remove(this.Content);
                    };
                    

                    fadeStoryboard.Begin();
                };
                storyboard.Begin();
                
            }
            isOpen = false;
        }

        /// <summary>
        /// Closes the popup from a dialog's own buttons; isCancel tells whether the dialog was
        /// cancelled. The popup closes the same way in both cases.
        /// </summary>
        public void Close(bool isCancel)
        {
            // isCancel is ignored; both outcomes take the same closing path.
            this.Close();
        }

        #region Helper Methods

        private Grid GetRootGrid()
        {
            var res = this.Parent;

            // With IsAllModalWindow set, the walk climbs logical parents that are
            // FrameworkElements until it reaches one with no parent or a parent of another kind.
            if(this.IsAllModalWindow){
                while (res != null && res.Parent != null)
                {
                    var reference = res;
                    if (reference.Parent is FrameworkElement)
                    {
                        res = reference.Parent as FrameworkElement;
                    }
                    else
                    {
                        // A parent that is no FrameworkElement (a content element, say) ends the
                        // walk at the element below it.
                        break;
                    }
                }

                // The element reached must be a ContentControl whose Content is a Grid; a non-Grid
                // content yields null, and Show and Close then do nothing.
                return ((res as System.Windows.Controls.ContentControl).Content as Grid);
            }

            // Without IsAllModalWindow, Parent itself must be the Grid; any other element gives
            // null.
            return res as Grid;
        }

        #endregion
    }
}
