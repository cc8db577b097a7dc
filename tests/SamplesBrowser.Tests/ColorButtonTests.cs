/*
 * Tests ColorButton by invoking its protected handlers through reflection and rendering it into a
 * bitmap. They check the painted face colour for each state, when Click is raised, and which
 * properties the designer exposes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SamplesBrowser.Tests
{
    public class ColorButtonTests
    {
        /// <summary>
        /// Looks up the non-public instance method by name and invokes it with the given arguments,
        /// or with a left single click at (10, 10) when none are given.
        /// </summary>
        internal static void Raise(ColorButton button, string handler, EventArgs e = null)
        {
            typeof(ColorButton).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(button, new object[] { e ?? new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
        }

        /// <summary>
        /// Draws the whole control into a bitmap of its own size and returns the middle pixel, so
        /// it can be compared with a colour property's ToArgb.
        /// </summary>
        private static int Centre(ColorButton button)
        {
            using (var bitmap = new Bitmap(button.Width, button.Height))
            {
                button.DrawToBitmap(bitmap, new Rectangle(0, 0, button.Width, button.Height));
                return bitmap.GetPixel(button.Width / 2, button.Height / 2).ToArgb();
            }
        }

        [Fact]
        public void FaceColourFollowsTheMouseAndEnabledState()
        {
            // The states are checked in order: normal, hover after entering, pressed after a mouse
            // down, and disabled once Enabled is false.
            using (var button = new ColorButton())
            {
                Assert.Equal(button.NormalColor.ToArgb(), Centre(button));
                Raise(button, "OnMouseEnter");
                Assert.Equal(button.HoverColor.ToArgb(), Centre(button));
                Raise(button, "OnMouseDown");
                Assert.Equal(button.PressedColor.ToArgb(), Centre(button));
                button.Enabled = false;
                Assert.Equal(button.DisabledColor.ToArgb(), Centre(button));
            }

            // Painting centres its own caption without changing the shared format other controls use.
            Assert.Equal(StringAlignment.Near, StringFormat.GenericTypographic.Alignment);
        }

        [Fact]
        public void ClickIsRaisedOnlyAfterAnEnabledMouseDownThatStaysOnTheButton()
        {
            using (var button = new ColorButton())
            {
                var clicks = 0;
                button.Click += (sender, e) => clicks++;

                // A mouse down followed by a click counts once.
                Raise(button, "OnMouseDown");
                Raise(button, "OnClick", EventArgs.Empty);
                Assert.Equal(1, clicks);

                // Leaving after the mouse down cancels the press, so the click is ignored and the
                // count stays at one.
                Raise(button, "OnMouseDown");
                Raise(button, "OnMouseLeave", EventArgs.Empty);
                Raise(button, "OnClick", EventArgs.Empty);
                Assert.Equal(1, clicks);

                // A mouse down on a disabled button does not arm it, so the click is ignored too.
                button.Enabled = false;
                Raise(button, "OnMouseDown");
                Raise(button, "OnClick", EventArgs.Empty);
                Assert.Equal(1, clicks);
            }
        }

        [Fact]
        public void DesignerHidesPropertiesThatPaintingIgnores()
        {
            // Mono's DesignSurface cannot be disposed: its root designer's Dispose is not implemented.
            var surface = new DesignSurface();
            // A Form root gives the surface a container, so CreateComponent builds the button
            // under a designer that filters its properties.
            surface.BeginLoad(typeof(Form));
            var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            var properties = TypeDescriptor.GetProperties(host.CreateComponent(typeof(ColorButton)));

            // Properties the designer filters out are absent from the descriptor collection, so
            // indexing them yields null, while Text stays visible.
            foreach (var name in new[] { "AllowDrop", "BackColor", "BackgroundImage", "ContextMenu" })
                Assert.Null(properties[name]);
            Assert.NotNull(properties["Text"]);
        }
    }
}
