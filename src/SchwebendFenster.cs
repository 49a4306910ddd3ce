/*
 * A small, borderless, always-on-top square window that works as a floating button. It shows a
 * label, a red count badge and a lasso area at the bottom, accepts dropped files or text, and can
 * be dragged around the screen. Mouse handling runs in three steps: the press handler records the
 * start positions and captures the mouse, the move handler moves the window once the pointer has
 * travelled 4 device pixels, and the release handler reports either a new position, a lasso click
 * or a plain click. _opacity is the resting opacity that hover, drag-over and AktualisierOpacity
 * all return to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Formulierer
{
    public class SchwebendFenster : Window
    {
        /// <summary>
        /// Pointer offset inside the window at the press, in DIPs. It is subtracted from the
        /// pointer's screen position so the grabbed spot stays under the cursor.
        /// </summary>
        private double _dragX, _dragY;
        private double _dragStartLeft, _dragStartTop;
        /// <summary>
        /// Pointer screen position at the press, in device pixels. It is used only for the movement
        /// threshold.
        /// </summary>
        private double _dragStartScreenX, _dragStartScreenY;
        /// <summary>
        /// Set once the threshold is passed and kept for the rest of the gesture.
        /// </summary>
        private bool   _hatGedraggt;
        /// <summary>
        /// True from a press on the border until release or capture loss.
        /// </summary>
        private bool   _dragWasActive;
        private double _opacity;
        private Border     _mainBorder;
        private TextBlock  _badgeLbl;
        private TextBlock  _textLbl;

        public event Action              Klick;
        public event Action              LassoGeklickt;
        public event Action<double,double> PositionChanged;
        public event Action<string[]>             DateienGedropt;
        public event Action<string>               TextGedropt;
        /// <summary>
        /// Writable from outside, so a caller can change whether the next MouseMove moves the
        /// window and whether the release counts as a drag.
        /// </summary>
        public bool HatGedraggt { get => _hatGedraggt; set => _hatGedraggt = value; }

        /// <summary>
        /// Zero or negative hides the badge; any positive count is shown as text, e.g. 3 shows "3".
        /// </summary>
        public void AktualisierBadge(int anzahl)
        {
            if (_badgeLbl == null) return;
            if (anzahl <= 0) { _badgeLbl.Visibility = Visibility.Collapsed; return; }
            _badgeLbl.Text       = anzahl.ToString();
            _badgeLbl.Visibility = Visibility.Visible;
        }

        public void AktualisierText(string text) { if (_textLbl != null) _textLbl.Text = text; }

        /// <summary>
        /// Stored so later hover and drag-leave handlers restore this value. Any value of 0.85 or
        /// more makes hover clamp to full opacity.
        /// </summary>
        public void AktualisierOpacity(double op)
        {
            _opacity = op;
            if (_mainBorder != null) _mainBorder.Opacity = op;
        }

        public SchwebendFenster(Color fg, Color akzent, double opacity = 0.9, double guiSkala = 1.0)
        {
            _opacity = opacity;

            // Only the window size scales. For example, guiSkala 1.5 gives Math.Round(66) = 66,
            // while the font sizes stay fixed.
            double sz = Math.Round(44 * guiSkala);
            Width  = sz;
            Height = sz;
            WindowStyle   = WindowStyle.None;
            ResizeMode    = ResizeMode.NoResize;
            // WPF allows transparency only together with WindowStyle.None, so these settings
            // belong together.
            AllowsTransparency = true;
            Background    = Brushes.Transparent;
            Topmost       = true;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.Manual;

            _textLbl = new TextBlock
            {
                Text               = "F",
                Foreground         = new SolidColorBrush(Colors.White),
                FontSize           = 10,
                FontFamily         = new FontFamily("Segoe UI"),
                FontWeight         = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment  = VerticalAlignment.Top,
                Margin             = new Thickness(0, 5, 0, 0)
            };

            _badgeLbl = new TextBlock
            {
                Foreground         = new SolidColorBrush(Colors.White),
                Background         = new SolidColorBrush(Color.FromArgb(200, 220, 60, 60)),
                FontSize           = 6,
                FontFamily         = new FontFamily("Segoe UI"),
                FontWeight         = FontWeights.Bold,
                Padding            = new Thickness(2, 1, 2, 1),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment  = VerticalAlignment.Top,
                Margin             = new Thickness(0, 2, 2, 0),
                Visibility         = Visibility.Collapsed
            };

            var lassoLbl = new TextBlock
            {
                Text               = "⬚",
                Foreground         = new SolidColorBrush(Color.FromArgb(160, 255, 255, 255)),
                FontSize           = 18,
                FontFamily         = new FontFamily("Segoe UI"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment  = VerticalAlignment.Bottom,
                Margin             = new Thickness(0, 0, 0, 1)
            };

            var lassoBorder = new Border
            {
                Background          = Brushes.Transparent,
                CornerRadius        = new CornerRadius(5),
                Padding             = new Thickness(4, 2, 4, 2),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment   = VerticalAlignment.Bottom,
                Margin              = new Thickness(0, 0, 0, 1),
                Child               = lassoLbl,
                Cursor              = Cursors.Cross
            };
            lassoBorder.MouseEnter      += (_, _) => { lassoBorder.Background = new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)); lassoLbl.Foreground = new SolidColorBrush(Colors.White); };
            lassoBorder.MouseLeave      += (_, _) => { lassoBorder.Background = Brushes.Transparent; lassoLbl.Foreground = new SolidColorBrush(Color.FromArgb(160, 255, 255, 255)); };
            // This handler does not mark the event handled, so a press on the lasso still bubbles
            // to the outer border and goes through the same drag and click logic.
            lassoBorder.MouseLeftButtonDown += (_, _) => { };

            var grid = new Grid();
            grid.Children.Add(_textLbl);
            grid.Children.Add(_badgeLbl);
            grid.Children.Add(lassoBorder);

            var border = new Border
            {
                Width  = sz,
                Height = sz,
                CornerRadius = new CornerRadius(10),
                Background = new SolidColorBrush(Color.FromArgb(230, 0, 100, 210)),
                Effect = new DropShadowEffect
                {
                    Color       = Colors.Black,
                    BlurRadius  = 14,
                    ShadowDepth = 4,
                    Opacity     = 0.75
                },
                Child  = grid,
                Cursor = Cursors.Hand,
                Opacity = opacity
            };

            _mainBorder = border;
            // Hover raises opacity by 0.15, capped at 1.0: 0.9 becomes 1.0 and 0.5 becomes 0.65.
            border.MouseEnter += (_, _) => border.Opacity = Math.Min(1.0, _opacity + 0.15);
            border.MouseLeave += (_, _) => border.Opacity  = _opacity;

            // ── Drop-Target ────────────────────────────────────────────────────
            border.AllowDrop = true;
            // The format test is repeated on every DragOver so the cursor keeps showing Copy for
            // files, Unicode text or plain text, and None for anything else.
            border.DragOver  += (_, e) =>
            {
                e.Effects = (e.Data.GetDataPresent(DataFormats.FileDrop) ||
                             e.Data.GetDataPresent(DataFormats.UnicodeText) ||
                             e.Data.GetDataPresent(DataFormats.Text))
                    ? DragDropEffects.Copy : DragDropEffects.None;
                e.Handled = true;
            };
            border.DragEnter += (_, e) =>
            {
                e.Effects = (e.Data.GetDataPresent(DataFormats.FileDrop) ||
                             e.Data.GetDataPresent(DataFormats.UnicodeText) ||
                             e.Data.GetDataPresent(DataFormats.Text))
                    ? DragDropEffects.Copy : DragDropEffects.None;
                // Dims to 0.6 as feedback while an acceptable payload hovers over the border.
                border.Opacity = e.Effects == DragDropEffects.Copy ? 0.6 : _opacity;
                e.Handled = true;
            };
            border.DragLeave += (_, _) => border.Opacity = _opacity;
            border.Drop      += (_, e) =>
            {
                // Sets opacity to full, not to _opacity. It stays that way until the next
                // MouseLeave resets it.
                border.Opacity = 1.0;

                // Zuerst Dateien (höchste Priorität)
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Files take precedence over text. An empty or null file list raises no event
                    // and leaves the badge unchanged, but the drop is still marked handled.
                    var dateien = (string[])e.Data.GetData(DataFormats.FileDrop);
                    if (dateien != null && dateien.Length > 0)
                    {
                        DateienGedropt?.Invoke(dateien);
                        AktualisierBadge(dateien.Length);
                    }
                    e.Handled = true;
                    return;
                }

                // Dann Text
                string text = null;
                // Unicode text is preferred over plain text. Null or whitespace-only text is
                // ignored; anything else is trimmed before TextGedropt is raised.
                if (e.Data.GetDataPresent(DataFormats.UnicodeText))
                    text = e.Data.GetData(DataFormats.UnicodeText) as string;
                else if (e.Data.GetDataPresent(DataFormats.Text))
                    text = e.Data.GetData(DataFormats.Text) as string;

                if (!string.IsNullOrWhiteSpace(text))
                    TextGedropt?.Invoke(text.Trim());

                e.Handled = true;
            };

            border.MouseLeftButtonDown += (_, e) =>
            {
                _dragX = e.GetPosition(this).X;
                _dragY = e.GetPosition(this).Y;
                _dragStartLeft = Left;
                _dragStartTop  = Top;
                // PointToScreen returns device pixels, not DIPs.
                var sp = PointToScreen(e.GetPosition(this));
                _dragStartScreenX = sp.X;
                _dragStartScreenY = sp.Y;
                _hatGedraggt   = false;
                _dragWasActive = true;
                // Capture keeps MouseMove and MouseLeftButtonUp coming to the border even when the
                // pointer leaves this small window.
                border.CaptureMouse();
            };
            border.MouseMove += (_, e) =>
            {
                if (!border.IsMouseCaptured) return;
                var sc = PointToScreen(e.GetPosition(this));
                var src = PresentationSource.FromVisual(this);
                // TransformFromDevice converts pixels to DIPs. At 150% scaling M11 is about 0.667,
                // so a pointer at 900 px becomes 600 DIP; minus a _dragX of 20 this gives Left
                // 580. Without a presentation source the factor is 1.0.
                double dipX = src?.CompositionTarget?.TransformFromDevice.M11 ?? 1.0;
                double dipY = src?.CompositionTarget?.TransformFromDevice.M22 ?? 1.0;
                double newLeft = sc.X * dipX - _dragX;
                double newTop  = sc.Y * dipY - _dragY;
                // Schwelle: erst ab 4px Pixelbewegung als Drag werten (nicht 4 DIP)
                if (!_hatGedraggt)
                {
                    // The threshold compares raw pixels: a 3 px move still counts as a click,
                    // while 4 px on either axis starts the drag.
                    double dx = Math.Abs(sc.X - _dragStartScreenX);
                    double dy = Math.Abs(sc.Y - _dragStartScreenY);
                    if (dx >= 4 || dy >= 4) _hatGedraggt = true;
                }
                if (_hatGedraggt) { Left = newLeft; Top = newTop; }
            };
            // ReleaseMouseCapture in the release handler also raises this event and clears both
            // flags.
            border.LostMouseCapture += (_, _) => { _hatGedraggt = false; _dragWasActive = false; };
            border.MouseLeftButtonUp += (_, e) =>
            {
                // Capture state and the drag flag are read before releasing capture, because the
                // release clears them through LostMouseCapture.
                var hatCapture = border.IsMouseCaptured;
                var gedraggt   = _hatGedraggt;
                if (hatCapture) border.ReleaseMouseCapture();
                // PositionChanged immer feuern wenn sich das Fenster bewegt hat
                var fensterBewegt = Left != _dragStartLeft || Top != _dragStartTop;
                bool war = gedraggt || fensterBewegt;
                _hatGedraggt = false;
                if (!hatCapture && !_dragWasActive) return;  // kein echter Drag — nur zurücksetzen
                if (!hatCapture) { _dragWasActive = false; return; }  // Capture verloren — zurücksetzen
                _dragWasActive = false;
                if (war)
                    PositionChanged?.Invoke(Left, Top);
                else
                {
                    // A press and release without movement is hit-tested against the lasso
                    // border's own bounds, edges included. A hit raises LassoGeklickt; anywhere
                    // else raises Klick.
                    var posLasso = e.GetPosition(lassoBorder);
                    bool amLasso = posLasso.X >= 0 && posLasso.Y >= 0 &&
                                   posLasso.X <= lassoBorder.ActualWidth &&
                                   posLasso.Y <= lassoBorder.ActualHeight;
                    if (amLasso) LassoGeklickt?.Invoke();
                    else         Klick?.Invoke();
                }
            };

            Content = border;
        }
    }
}
