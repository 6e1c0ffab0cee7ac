/*
 * Draws a segmented progress bar as a row or column of rectangles on MainCanvas. Each dependency
 * property has a change callback that calls Update. Update clears the canvas and rebuilds every
 * block from the current size, range and brushes. It returns early until the control is loaded, so
 * the Loaded handler draws the first frame. A block is lit when at least half of it falls inside
 * the filled length.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GardeRel
{
  public partial class StepProgressBar : UserControl
  {
    #region  'Value' Dependency Property 

    /// Value DependencyProperty 
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value",
                                    typeof(Double),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata((Double)0, (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));

    /// <summary> 
    /// Gets or sets the value assigned to the progress bar. 
    /// </summary> 
    public Double Value
    {
      get { return (Double)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }
    #endregion

    #region 'Minimum' Dependency Property

    // Minimum DependencyProperty 
    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register("Minimum",
                                    typeof(Double),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata((Double)0, (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));

    /// <summary> 
    /// Gets or sets the Minimum value of the range of controls 
    /// </summary> 
    public Double Minimum
    {
      get { return (Double)GetValue(MinimumProperty); }
      set { SetValue(MinimumProperty, value); }
    }
    #endregion

    #region  'Maximum' Dependency Property 

    // Maximum DependencyProperty 
    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum",
                                    typeof(Double),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata((Double)100, (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));

    /// <summary> 
    /// Gets or sets the Maximum value of the range of controls. 
    /// </summary> 
    public Double Maximum
    {
      get { return (Double)GetValue(MaximumProperty); }
      set { SetValue(MaximumProperty, value); }
    }
    #endregion

    #region  'BlockCount' Dependency Property

    // BlockCount DependencyProperty 
    public static readonly DependencyProperty BlockCountProperty =
        DependencyProperty.Register("BlockCount",
                                    typeof(Int32),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata(44, (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));
    /// <summary> 
    /// Gets or sets the number of blocks drawn. 
    /// </summary> 
    public Int32 BlockCount
    {
      // A BlockCount of zero makes the block-size division infinite, and the loop then draws
      // nothing.
      get { return (Int32)GetValue(BlockCountProperty); }
      set { SetValue(BlockCountProperty, value); }
    }
    #endregion

    #region  'Spacing' Dependency Property

    /// Spacing DependencyProperty 
    public static readonly DependencyProperty SpacingProperty =
        DependencyProperty.Register("Spacing",
                                    typeof(Single),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata((Single)4, (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));

    /// <summary> 
    /// Gets or sets the space between two blocks. 
    /// </summary> 
    public Single Spacing
    {
      // Subtracted BlockCount−1 times from the canvas length before that length is divided into
      // blocks.
      get { return (Single)GetValue(SpacingProperty); }
      set { SetValue(SpacingProperty, value); }
    }
    #endregion

    #region  'Orientation' Dependency Property 
    /// Orientation DependencyProperty 
    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register("Orientation",
                                    typeof(Orientation),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata(Orientation.Vertical, (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));

    /// <summary> 
    /// Gets or sets the orientation of the bar. 
    /// </summary> 
    public Orientation Orientation
    {
      // Vertical, the default, fills from the bottom up; Horizontal fills from the left.
      get { return (Orientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }
    #endregion

    #region  'BlockOnBrush' Dependency Property
    /// BlockOnBrush DependencyProperty 
    public static readonly DependencyProperty BlockOnBrushProperty =
        DependencyProperty.Register("BlockOnBrush",
                                    typeof(Brush),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(21, 145, 196)), (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));

    /// <summary> 
    /// Gets or sets the brush of the lit blocks. 
    /// </summary> 
    public Brush BlockOnBrush
    {
      get { return (Brush)GetValue(BlockOnBrushProperty); }
      set { SetValue(BlockOnBrushProperty, value); }
    }
    #endregion

    #region  'BlockOffBrush' Dependency Property  

    /// BlockOffBrush DependencyProperty 
    public static readonly DependencyProperty BlockOffBrushProperty =
        DependencyProperty.Register("BlockOffBrush",
                                    typeof(Brush),
                                    typeof(StepProgressBar),
                                    new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(45, 50, 52)), (o, e) =>
                                    {
                                      ((StepProgressBar)o).Update();
                                    }));

    /// <summary> 
    /// Gets or sets the brush of the unlit blocks. 
    /// </summary> 
    public Brush BlockOffBrush
    {
      get { return (Brush)GetValue(BlockOffBrushProperty); }
      set { SetValue(BlockOffBrushProperty, value); }
    }
    #endregion

    public StepProgressBar()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Update returns early until IsLoaded is true, so this handler gives the first drawing.
    /// </summary>
    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      Update();
    }

    //Private Methods

    void Update()
    {
      if (!IsLoaded)
      {
        return;
      }

      // For example, Value 25 with Minimum 0 and Maximum 100 gives 0.25. The result is not
      // clamped, so out-of-range values give fractions below 0 or above 1. Equal Minimum and
      // Maximum divide by zero and give an infinite or NaN fraction.
      double valuePerc = (Value - Minimum) / (Maximum - Minimum);
      double availableSpace = 0;
      Point startPoint = new Point(0, 0);
      Size blockSize = new Size();
      Size spacerSize = new Size();

      // All blocks are rebuilt from scratch on each call.
      MainCanvas.Children.Clear();

      if (Orientation == Orientation.Vertical)
      {
        // The filled length in canvas units, with the gaps counted as part of it.
        availableSpace = MainCanvas.ActualHeight * valuePerc;
        blockSize.Width = MainCanvas.ActualWidth;
        // For example, height 100, BlockCount 10 and Spacing 4 give (100−36)/10 = 6.4 per block, a
        // step of 10.4. A canvas shorter than Spacing×(BlockCount−1) gives a negative size.
        blockSize.Height = (MainCanvas.ActualHeight - (Spacing * (BlockCount - 1))) / BlockCount;
        spacerSize.Width = MainCanvas.ActualWidth;
        spacerSize.Height = Spacing;
      }
      else
      {
        availableSpace = MainCanvas.ActualWidth * valuePerc;
        blockSize.Height = MainCanvas.ActualHeight;
        blockSize.Width = (MainCanvas.ActualWidth - (Spacing * (BlockCount - 1))) / BlockCount;
        spacerSize.Height = MainCanvas.ActualHeight;
        spacerSize.Width = Spacing;
      }

      for (int i = 0; i < BlockCount; i++)
      {
        Rectangle b = new Rectangle();
        b.Width = blockSize.Width;
        b.Height = blockSize.Height;

        this.MainCanvas.Children.Add(b);
        Canvas.SetLeft(b, startPoint.X);
        Canvas.SetTop(b, startPoint.Y);

        bool isOnBlock = false;
        if (Orientation == Orientation.Vertical)
        {
          // Blocks are placed top-down while the fill grows from the bottom, so this compares the
          // unlit top length with the block's top edge. In the example, 50% leaves 50 unlit: the
          // block at y=41.6 gives 8.4/6.4≈1.31 and stays off, while the block at y=52 gives a
          // negative value and is lit. Blocks 5 to 9 are lit.
          isOnBlock = (MainCanvas.ActualHeight - availableSpace - startPoint.Y) / blockSize.Height < .50;
          startPoint.Y += blockSize.Height + spacerSize.Height;
        }
        else
        {
          // Lit when more than half the block lies within the filled length from the left. With 50
          // filled and the same sizes, the block at x=41.6 gives 1.31 and is lit, the one at x=52
          // is not, and blocks 0 to 4 are lit.
          isOnBlock = (availableSpace - startPoint.X) / blockSize.Width > .50;
          startPoint.X += blockSize.Width + spacerSize.Width;
        }
        b.Fill = isOnBlock ? BlockOnBrush : BlockOffBrush;

      }

    }
  }
}
