using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;
using View = braraVia.AutoCAD.View;


namespace braraVia.AutoCAD
{
    public static partial class TransientMarkers
    {

        /// <summary>
        /// A class for transient representaion of a block reference. This simplifies Add-a-Marker operations.
        /// </summary>
        private class TransientMarker
        {

            /// <summary>
            /// The transient drawing identifier
            /// </summary>
            private long _Id;


            /// <summary>
            /// Property flag to monitor autoscale
            /// </summary>
            private bool _AutoScale;


            /// <summary>
            /// Property for internal transient block, if any
            /// </summary>
            private BlockReference _Block;


            /// <summary>
            /// Property for internal transient marker line, if any
            /// </summary>
            private Line _Line;


            /// <summary>
            /// Property for internal transient marker string, if any
            /// </summary>
            private DBText _Text;


            /// <summary>
            /// Property for multiple viewport options
            /// </summary>
            private IntegerCollection _Views;


            /// <summary>
            /// Property for block rotation
            /// </summary>
            private double _Rotation;


            /// <summary>
            /// Property for block scale
            /// </summary>
            private double _ScaleFactor;


            /// <summary>
            /// Property for a specific marker label
            /// </summary>
            private string _Tag;


            /// <summary>
            /// Gets the transient identifier
            /// </summary>
            /// <returns>The numeric identifier of the marker</returns>
            public long Id { get { return _Id; } }


            /// <summary>
            /// Gets the autoscale flag of the transient marker
            /// </summary>
            /// <returns>A flag to determine if marker should autoscale or not</returns>
            public bool AutoScale { get { return _AutoScale; } }


            /// <summary>
            /// Gets the internal transient block, if any
            /// </summary>
            /// <returns>The block id or Null</returns>
            public ObjectId BlockDefinition { get { return HasBlock ? _Block.BlockTableRecord : ObjectId.Null; } }


            /// <summary>
            /// Gets the internal transient block, if any
            /// </summary>
            /// <returns>The block name or Null</returns>
            public string BlockName { get { return HasBlock ? _Block.BlockName : null; } }


            /// <summary>
            /// Gets the internal transient block, if any
            /// </summary>
            /// <returns>The raw block reference. This may be Null if no block was available during initialization</returns>
            public BlockReference BlockReference { get { return _Block; } }


            /// <summary>
            /// Gets the internal transient line, if any
            /// </summary>
            /// <returns>The raw line. This may be Null if no line was available during initialization</returns>
            public Line Line { get { return _Line; } }


            /// <summary>
            /// Gets the internal transient Text, if any
            /// </summary>
            /// <returns>The raw text. This may be Null if no text was set</returns>
            public DBText Text { get { return _Text; } }


            /// <summary>
            /// Gets or sets the current transient color
            /// </summary>
            public int ColorIndex
            {
                // Applies the color to every part present, then refreshes so the change is drawn.
                set
                {
                    if (HasBlock)
                        _Block.ColorIndex = value;
                    if (HasLine)
                        _Line.ColorIndex = value;
                    if (HasText)
                        _Text.ColorIndex = value;
                    Refresh();
                }
                // Reads the block only. Without a block, 0 is returned even if a line or text
                // carries a color.
                get { return HasBlock ? _Block.ColorIndex : 0; }
            }


            /// <summary>
            /// Gets the current transient Database, if any
            /// </summary>
            /// <returns>The database in use - commonly Null</returns>
            public Database Database { get { return HasBlock ? BlockDefinition.Database : null; } }


            /// <summary>
            /// Gets the current transient HasBlock flag
            /// </summary>
            /// <returns>True if this object references a block, false if not</returns>
            public bool HasBlock { get { return _Block != null; } }


            /// <summary>
            /// Gets the current transient HasLine flag
            /// </summary>
            /// <returns>True if this object references a line, false if not</returns>
            public bool HasLine { get { return _Line != null; } }


            /// <summary>
            /// Gets the current transient HasText flag
            /// </summary>
            /// <returns>True if this object references a text, false if not</returns>
            public bool HasText { get { return _Text != null; } }


            /// <summary>
            /// Gets the position of the transient marker
            /// </summary>
            /// <returns>The insertion, if any</returns>
            public Point3d Position { get { return HasBlock ? _Block.Position : Point3d.Origin; } }


            /// <summary>
            /// Gets or sets the block rotation
            /// </summary>
            public double Rotation
            {
                // Changes only the block and the text, and nothing is refreshed. _Rotation keeps
                // the constructor value, so the getter does not reflect this set.
                set
                {
                    if (HasBlock)
                        _Block.Rotation = value;
                    if (HasText)
                        _Text.Rotation = value;
                }
                get { return _Rotation; }
            }


            /// <summary>
            /// Gets or sets the block scalefactor
            /// </summary>
            public double ScaleFactor
            {
                set
                {
                    // Zero or negative values are ignored. _ScaleFactor is not updated and no
                    // refresh is made.
                    if (value > 0)
                    {
                        if (HasBlock)
                            _Block.ScaleFactors = new Scale3d(value);
                        if (HasText)
                        {
                            // Text height follows the scale, and the text sits one scale unit up
                            // and right of the block position with Z forced to 0. For example, a
                            // block at (10, 5, 3) with value 2 gives text at (12, 7, 0) with
                            // height 2.
                            _Text.Height = value;
                            Point3d ptPosition = Position;
                            ptPosition = new Point3d(ptPosition.X + value, ptPosition.Y + value, 0);
                            _Text.Position = ptPosition;
                            _Text.Justify = AttachmentPoint.BottomLeft;
                            _Text.AlignmentPoint = ptPosition;
                        }
                    }
                }
                get { return _ScaleFactor; }
            }


            /// <summary>
            /// Gets or sets the marker tag
            /// </summary>
            public string Tag
            {
                set
                {
                    // Null is stored as an empty string, so Tag is null only after Dispose.
                    _Tag = value == null ? "" : value;
                }
                get { return _Tag; }
            }


            /// <summary>
            /// Gets the viewport affected by this transient marker
            /// </summary>
            public IntegerCollection Views { get { return _Views; } }


            /// <summary>
            /// The identifier to uniquely identify this marker
            /// </summary>
            private static long _AutoInc = 1;


            /// <summary>
            /// Initializes the marker
            /// </summary>
            /// <param name="oBlock">A block reference</param>
            /// <param name="oViews">The viewport id to apply this marker to</param>
            /// <param name="nScale">The initial scale to apply this marker</param>
            /// <param name="nRot">The initial rotation to apply this marker</param>
            /// <param name="doAutoScale">A flag to autoscale this marker</param>
            /// <param name="sTag">A tag to apply to this marker</param>
            public TransientMarker(BlockReference oBlock, IntegerCollection oViews, double nScale = 1, double nRot = 0, bool doAutoScale = false, string sTag = "") : base()
            {
                // _AutoInc is static and shared by all markers, so ids start at 1 and grow across
                // every instance. Dispose resets a marker's id to -1.
                _Id = _AutoInc++;
                _AutoScale = false;
                _Block = null;
                _Line = null;
                _Text = null;
                _Rotation = 0;
                _ScaleFactor = 1;
                _Tag = "";
                _Views = new IntegerCollection();

                // Set values
                _Block = oBlock;
                // nScale and nRot are only recorded for the getters. The block is shown with its
                // own scale and rotation.
                _ScaleFactor = nScale;
                _Rotation = nRot;
                _AutoScale = doAutoScale;
                // The views are copied, so later changes to the caller's collection do not move
                // the marker. oViews must not be null.
                _Views.AddRange(oViews.ToArray());
                _Tag = sTag == null ? "" : sTag;

                // Shows the marker at once. TransientMarkers._TransientManager must already exist,
                // because Show does not check it.
                Show();
            }


            /// <summary>
            /// Initializes the marker
            /// </summary>
            /// <param name="oBlock">A block reference</param>
            /// <param name="oLine">A base/tail Line reference that extends from the block base point - this may be null</param>
            /// <param name="oViews">The viewport id to apply this marker to</param>
            /// <param name="nScale">The initial scale to apply this marker</param>
            /// <param name="nRot">The initial rotation to apply this marker</param>
            /// <param name="doAutoScale">A flag to autoscale this marker</param>
            /// <param name="sTag">A tag to apply to this marker</param>
            public TransientMarker(BlockReference oBlock, Line oLine, IntegerCollection oViews, double nScale = 1, double nRot = 0, bool doAutoScale = false, string sTag = "") : base()
            {
                // Same as the block-only constructor, plus an optional tail line that is shown
                // together with the block.
                _Id = _AutoInc++;
                _AutoScale = false;
                _Block = null;
                _Line = null;
                _Text = null;
                _Rotation = 0;
                _ScaleFactor = 1;
                _Tag = "";
                _Views = new IntegerCollection();

                // Set values
                _Block = oBlock;
                _Line = oLine;
                _ScaleFactor = nScale;
                _Rotation = nRot;
                _AutoScale = doAutoScale;
                _Views.AddRange(oViews.ToArray());
                _Tag = sTag == null ? "" : sTag;

                Show();
            }


            /// <summary>
            /// Disposes of the transient, if any
            /// </summary>
            public void Dispose()
            {
                // Each part is erased from the transient manager before it is disposed, so nothing
                // stays drawn. Afterwards _Views is null and Id is -1, so Show(IntegerCollection)
                // must not be called on this marker again.
                if (HasBlock)
                {
                    TransientMarkers._TransientManager.EraseTransient(_Block, _Views);
                    _Block.Dispose();
                    _Block = null;
                }
                if (HasLine)
                {
                    TransientMarkers._TransientManager.EraseTransient(_Line, _Views);
                    _Line.Dispose();
                    _Line = null;
                }
                if (HasText)
                {
                    TransientMarkers._TransientManager.EraseTransient(_Text, _Views);
                    _Text.Dispose();
                    _Text = null;
                }
                if (_Views != null)
                {
                    _Views.Clear();
                    _Views = null;
                }
                _Tag = null;
                _Id = -1;
            }


            /// <summary>
            /// Hides the transient marker
            /// </summary>
            public void Hide()
            {
                // Erases the graphics but keeps the parts, so Show can draw them again.
                if (HasBlock)
                    TransientMarkers._TransientManager.EraseTransient(_Block, _Views);
                if (HasLine)
                    TransientMarkers._TransientManager.EraseTransient(_Line, _Views);
                if (HasText)
                    TransientMarkers._TransientManager.EraseTransient(_Text, _Views);
            }


            /// <summary>
            /// Refreshes marker graphics
            /// </summary>
            public void Refresh()
            {
                // Redraws the parts that are present with the stored view list. It adds nothing
                // new.
                if (HasBlock)
                    TransientMarkers._TransientManager.UpdateTransient(_Block, _Views);
                if (HasLine)
                    TransientMarkers._TransientManager.UpdateTransient(_Line, _Views);
                if (HasText)
                    TransientMarkers._TransientManager.UpdateTransient(_Text, _Views);
            }


            /// <summary>
            /// Sets the default text values based on the block size
            /// </summary>
            /// <param name="strLabel">A value to lable the marker with</param>
            public void SetText(string strLabel)
            {
                // A null label is ignored. An existing text only has its string replaced, keeping
                // its height and position.
                if (strLabel != null)
                {
                    if (HasText)
                    {
                        _Text.TextString = strLabel;
                        Refresh();
                    }
                    else
                    {

                        DBText oText = new DBText();
                        oText.TextString = strLabel;
                        // The height comes from View.CurrentSize for the recorded scale. The text
                        // is offset by that height in X and Y from the block position, with Z
                        // forced to 0.
                        double nHeight = View.CurrentSize(_ScaleFactor);
                        oText.Height = nHeight;
                        Point3d ptPosition = Position;
                        ptPosition = new Point3d(ptPosition.X + nHeight, ptPosition.Y + nHeight, 0);
                        oText.Position = ptPosition;
                        oText.Justify = AttachmentPoint.BottomLeft;
                        oText.AlignmentPoint = ptPosition;
                        _Text = oText;

                        // Show
                        if (TransientMarkers._TransientManager != null & _Views != null)
                            TransientMarkers._TransientManager.AddTransient(_Text, TransientDrawingMode.Main, 128, _Views);
                    }
                }
            }


            /// <summary>
            /// Shows the transient marker
            /// </summary>
            public void Show()
            {
                // Each part present is added with the stored view list.
                if (HasBlock)
                    TransientMarkers._TransientManager.AddTransient(_Block, TransientDrawingMode.Main, 128, _Views);
                if (HasLine)
                    TransientMarkers._TransientManager.AddTransient(_Line, TransientDrawingMode.Main, 128, _Views);
                if (HasText)
                    TransientMarkers._TransientManager.AddTransient(_Text, TransientDrawingMode.Main, 128, _Views);
            }


            /// <summary>
            /// Shows the transient marker
            /// </summary>
            /// <param name="oViews">The viewports to show the marker in, if any</param>
            public void Show(IntegerCollection oViews)
            {
                // Erase from the old views first. Clearing the list before Hide would leave the
                // marker drawn in the viewports it is leaving.
                Hide();
                _Views.Clear();
                _Views.AddRange(oViews.ToArray());
                Show();
            }

        }

    }
}
