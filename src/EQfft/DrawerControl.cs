/*
 * A themed control whose default style is keyed to its own type; Redraw invalidates it so WPF
 * renders it again.
 */
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.EQfft
{
	public class DrawerControl : Control
	{
		static DrawerControl()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerControl), new FrameworkPropertyMetadata(typeof(DrawerControl)));
		}
		public DrawerControl()
		{
		}
		public void Redraw()
		{
			this.InvalidateVisual();
		}
	}

}
