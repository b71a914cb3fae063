using Rendario.Infra.LogViewer.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Rendario.Infra.LogViewer.Classes
{
	/// <summary>
	/// Helper functions.
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// The cursor used when the mouse is displayed as grabbable.
		/// </summary>
		public static Cursor CursorGrab = new Cursor(new MemoryStream(Resources.grab));

		/// <summary>
		/// The cursor used when the mouse is displayed as grabbed.
		/// </summary>
		public static Cursor CursorGrabbed = new Cursor(new MemoryStream(Resources.grabbing));

		/// <summary>
		/// Banned chars for filenames.
		/// </summary>
		public static string[] bannedChars = { ".log", " ", "\\", "/", ":", ".", "-", ";", ")", "(" };

		/// <summary>
		/// A list of time unit names.
		/// </summary>
		public static List<string> timeList = new List<string> { "milliseconds", "seconds", "minutes", "hours", "days", "months", "years" };

		/// <summary>
		/// A random number generator.
		/// </summary>
		private static Random rnd = new Random(360);

		/// <summary>
		/// Load a library and return whether it succeeded.
		/// </summary>
		/// <param name="lpFileName">The filename of the DLL.</param>
		/// <returns>The DLL or null if not available.</returns>
		[DllImport("kernel32", SetLastError = true)]
		private static extern IntPtr LoadLibrary(string lpFileName);

		/// <summary>
		/// Free a DLL.
		/// </summary>
		/// <param name="hModule">A pointer to the DLL.</param>
		/// <returns>A value indicating whether it can be freed.</returns>
		[DllImport("kernel32", SetLastError = true)]
		private static extern bool FreeLibrary(IntPtr hModule);

		/// <summary>
		/// Parse a date time.
		/// </summary>
		/// <param name="value">An offset.</param>
		/// <param name="time">The unit of the time used.</param>
		/// <returns>The time span to use.</returns>
		public static TimeSpan ParseDateTimeOffset(string value, string time)
		{
			// Value is parsed as int, so fractions or text throw FormatException rather than
			// showing the message box.
			var millisecond = 0.0; // 1 == milliseconds, 2 === seconds, 3 === minutes, 4 == hour, 5 == day, 6 == moth, 7 == year 
			switch (timeList.IndexOf(time))
			{
				case 0:
					millisecond = int.Parse(value);
					break;
				case 1: // 1 second = 1000 milliseconds
					// Multiplying by 1000.0 switches to double arithmetic, so large values do not
					// overflow int.
					millisecond = int.Parse(value) * 1000.0;
					break;
				case 2: // 1 minute = 60 seconds
					millisecond = int.Parse(value) * 1000.0 * 60;
					break;
				case 3: // 1 hour = 60 minutes
					millisecond = int.Parse(value) * 1000.0 * 60 * 60;
					break;
				case 4: // 1 day = 24 hours
					millisecond = int.Parse(value) * 1000.0 * 60 * 60 * 24;
					break;
				case 5: // 1 month = 30 days
					millisecond = int.Parse(value) * 1000.0 * 60 * 60 * 24 * 30;
					break;
				case 6: // 1 year = 365 days
					millisecond = int.Parse(value) * 1000.0 * 60 * 60 * 24 * 365;
					break;
				// An unknown unit shows an error and returns a zero span.
				default:
					MessageBox.Show("Parsing of date time offset failed.", "Parse Error", MessageBoxButton.OK, MessageBoxImage.Error);
					break;
			}

			return TimeSpan.FromMilliseconds(millisecond);
		}

		/// <summary>
		/// Get an item by its type.
		/// </summary>
		/// <param name="element">An element to search in.</param>
		/// <param name="type">The type wished.</param>
		/// <returns>A matching item or null if not found.</returns>
		public static Visual GetDescendantByType(Visual element, Type type)
		{
			if ((element == null))
			{
				return null;
			}
			// Matches the exact type only; subclasses are not found.
			if (element.GetType() == type)
			{
				return element;
			}
			Visual foundElement = null;
			if (element is FrameworkElement)
			{
				(element as FrameworkElement).ApplyTemplate();
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
			{
				Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
				foundElement = GetDescendantByType(visual, type);
				if (foundElement != null)
				{
					break;
				}
			}
			return foundElement;
		}

		/// <summary>
		/// Find a scroll viewer from a given visual object.
		/// </summary>
		/// <param name="o">The dependency object to search in.</param>
		/// <returns>An object of type @ScrollViewer or null.</returns>
		public static DependencyObject GetScrollViewer(DependencyObject o)
		{
			// Return the DependencyObject if it is a ScrollViewer
			if ((o is ScrollViewer))
			{ return o; }

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(o, i);

				DependencyObject result = GetScrollViewer(child);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Generate a filename.
		/// </summary>
		/// <param name="filename">An optional existing filename.</param>
		/// <returns>A CleanFilename to use.</returns>
		public static string CreateFilename(string filename)
		{
			// remove invalid filename chars
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				filename = filename.Replace(c.ToString(), "");
			}
			// need to check other invalid path chars...
			foreach (char c in Path.GetInvalidPathChars())
			{
				filename = filename.Replace(c.ToString(), "");
			}

			foreach (string c in bannedChars)
			{
				filename = filename.Replace(c, "");
			}

			// good enough
			filename = string.Join("", filename.Where(x => x == '_' || char.IsLetterOrDigit(x)));

			return filename;
		}

		/// <summary>
		/// Pick a random brush.
		/// </summary>
		/// <returns>The brush picked.</returns>
		public static Brush PickRandomBrush()
		{
			Brush result = Brushes.Transparent;
			// A fresh unseeded Random per call can repeat results when called in quick succession.
			Random rnd = new Random();

			Type brushesType = typeof(Brushes);
			// Picks among all Brushes properties, including Transparent.
			var properties = brushesType.GetProperties();

			int random = rnd.Next(properties.Length);
			result = (Brush)properties[random].GetValue(null, null);

			return result;
		}

		/// <summary>
		/// Pick the next brush from the list given an index.
		/// </summary>
		/// <param name="i">The index.</param>
		/// <param name="colors">List of colors to use.</param>
		/// <returns>A new brush or null.</returns>
		public static Brush PickBrush(int i, ref List<System.Windows.Media.Color> colors)
		{
			// Generates another 100 colours on demand; an index more than 100 past the end still
			// throws.
			if (i >= colors.Count) // Ensure that there are at least 100 colors left.
			{
				CreateColors(ref colors);
			}

			return new SolidColorBrush(colors[i]);
		}

		/// <summary>
		/// Create a list of colors.
		/// </summary>
		/// <param name="colors">List of colors to use.</param>
		public static void CreateColors(ref List<System.Windows.Media.Color> colors)
		{
			double golden_ratio_conjugate = 0.618033988749895;
			int oldCount = colors.Count;
			int repeats = 0;

			// Ensure there is always at least 100 new colors.
			while (colors.Count < (oldCount + 100))
			{
				// The shared generator has a fixed seed, so the colour sequence is the same on
				// every run.
				double hue = rnd.Next();
				hue /= 1000.0;
				hue += golden_ratio_conjugate;
				// Adding the golden ratio conjugate and wrapping to [0,1) spreads the hues; e.g.
				// 0.5 becomes 0.118.
				hue %= 1;
				System.Windows.Media.Color color = HsvToRgb(hue * 360, 0.9, 0.99);

				// recreated colors are possible,
				// to guarantee uniqueness, no duplicates are allowed, until a thousand repeats
				// show that the fixed saturation and value have no new colour left.
				if (!colors.Contains(color) || ++repeats > 1000)
				{
					colors.Add(color);
				}
			}
		}

		/// <summary>
		/// Convert a HSV value to a RGB color.
		/// </summary>
		/// <param name="h">The hue.</param>
		/// <param name="S">The saturation.</param>
		/// <param name="V">The value.</param>
		/// <returns>The color generated.</returns>
		private static System.Windows.Media.Color HsvToRgb(double h, double S, double V)
		{
			// Support h in [-360,+360] (this extension cannot break anything, except for the colors)
			var h1 = h;
			while (h1 < 0)
			{
				h1 += 360;
			}
			while (h1 >= 360)
			{
				h1 -= 360;
			}

			double r, g, b;
			if (V <= 0)
			{ r = g = b = 0; }
			else if (S <= 0)
			{
				r = g = b = V;
			}
			else
			{
				// Each 60-degree sector gets its own case; e.g. h1 = 150 gives i = 2 and f = 0.5.
				double hf = h1 / 60.0;
				int i = (int)Math.Floor(hf);
				double f = hf - i;
				double pv = V * (1 - S);
				double qv = V * (1 - S * f);
				double tv = V * (1 - S * (1 - f));
				switch (i)
				{
					// Red is the dominant color
					case 0:
						r = V;
						g = tv;
						b = pv;
						break;
					// Green is the dominant color
					case 1:
						r = qv;
						g = V;
						b = pv;
						break;
					case 2:
						r = pv;
						g = V;
						b = tv;
						break;
					// Blue is the dominant color
					case 3:
						r = pv;
						g = qv;
						b = V;
						break;
					case 4:
						r = tv;
						g = pv;
						b = V;
						break;
					// Red is the dominant color
					case 5:
						r = V;
						g = pv;
						b = qv;
						break;
					// Just in case we overshoot on our math by a little, we put these here. Since its a switch it won't slow us down at all to put these here.
					case 6:
						r = V;
						g = tv;
						b = pv;
						break;
					case -1:
						r = V;
						g = pv;
						b = qv;
						break;
					// The color is not defined.
					default:
						r = g = b = V; // Just pretend its Black/White
						break;
				}
			}

			// Values are cast to byte before Clamp, so Clamp cannot change anything; V at most 1
			// keeps results within 0 to 255.
			return System.Windows.Media.Color.FromRgb(Clamp((byte)(r * 255)), Clamp((byte)(g * 255)), Clamp((byte)(b * 255)));
		}

		/// <summary>
		/// Clamp a byte to a valid range.
		/// </summary>
		/// <param name="i">The value.</param>
		/// <returns>An updated value.</returns>
		private static byte Clamp(byte i)
		{
			if (i > 255)
			{ return 255; }
			return i;
		}

		/// <summary>
		/// Set the current line.
		/// </summary>
		/// <param name="lv">The item to use.</param>
		/// <param name="index">The index of the point.</param>
		public static void ScrollIntoView(ListView lv, int index)
		{
			// do nothing if the index is "impossible"
			if (index < 0) { return; }

			// Reads the private items host through reflection; this fails if the list is not
			// hosted in a VirtualizingStackPanel.
			VirtualizingStackPanel sp = (VirtualizingStackPanel)typeof(ItemsControl).InvokeMember("_itemsHost",
				BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, lv, null);

			var ScrollableHeight = sp.ScrollOwner.ScrollableHeight;
			// Maps the index proportionally onto the scroll range; e.g. height 500, 100 items,
			// index 10 gives offset 51.
			double offset = ScrollableHeight / lv.Items.Count * index + 1;
			var diff = offset - sp.VerticalOffset;

			// Scrolls only when the target lies outside the current viewport.
			if (diff > sp.ViewportHeight || diff < 0)
			{ sp.SetVerticalOffset(Math.Round(offset, 1)); }
		}

		/// <summary>
		/// Return the usage estimate of the log file.
		/// </summary>
		/// <param name="path">The file path to the log file.</param>
		/// <returns>The percentage of the log buffer that is in use.</returns>
		public static double GetLogFileUsage(string path)
		{
			byte[] b;
			long read = 0;
			using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// Search from the end to the beginning for the first non-zero-value byte.
				// Return the usage as a percentage.
				long length = fs.Length;

				// Return empty, if the file length is zero.
				if (0 == length)
				{
					// An empty file reports 1 percent usage, not zero.
					return 1.0;
				}

				// Scans backwards in chunks of one percent of the length; files under 100 bytes
				// are read in a single chunk.
				long bs = length / 100; // 0.01
										// If the length is not greater than bs, we dont need a loop.
				if (0 == bs)
				{
					bs = length;
				}

				// Start position
				long start = length - bs;
				// Any tail shorter than one chunk at the start of the file is never scanned, so a
				// file with no non-zero byte found returns 0.
				while (start >= 0)
				{
					fs.Seek(start, SeekOrigin.Begin);
					b = new BinaryReader(fs).ReadBytes((int)bs);

					// Search in chunk of size bs.
					for (long i = bs - 1; i >= 0; i--)
					{
						if (0 != b[i])
						{
							read = start + i;
							var res = (double)read / length * 100.0;
							// Any usage below 1 percent is reported as 1, anything else is rounded
							// to a whole percent.
							return (res > 0 && res < 1 ? 1 : Math.Round(res, 0));
						}
					}
					start = start - bs;
				}

			}
			return 0;
		}

		/// <summary>
		/// Find an element in a visual tree by name.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		/// <param name="root">The root element of the visual tree to search in.</param>
		/// <returns>A frameworkelement or null.</returns>
		public static FrameworkElement FindByName(string name, FrameworkElement root)
		{
			Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
			tree.Push(root);

			while (tree.Count > 0)
			{
				FrameworkElement current = tree.Pop();
				// Search is depth-first through the visual tree; the root must be non-null.
				if (current.Name == name)
				{
					return current; // the element was found!
				}

				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; ++i)
				{
					DependencyObject child = VisualTreeHelper.GetChild(current, i);
					if (child is FrameworkElement)
					{
						tree.Push((FrameworkElement)child);
					}
				}
			}
			// No element found
			return null;
		}

		/// <summary>
		/// Determines if a dll/exe is build as a debug/private or release/public build
		/// </summary>
		/// <param name="filepath">Path to dll or exe</param>
		/// <returns>Returns true if the dll/exe is compiled .Net assemblies as debugging and false otherwise</returns>
		public static bool IsAssemblyDebugBuild(String filepath)
		{
			// LoadFile keeps the assembly loaded in the current domain for the rest of the
			// process.
			return IsAssemblyDebugBuild(System.Reflection.Assembly.LoadFile(Path.GetFullPath(filepath)));
		}

		/// <summary>
		/// Checks if an Assembly has been compiled in debug configuration.
		/// </summary>
		/// <param name="assembly"></param>
		/// <returns>true if the assembly has been compiled configuration debug.</returns>
		private static bool IsAssemblyDebugBuild(Assembly assembly)
		{
			foreach (var attribute in assembly.GetCustomAttributes(false))
			{
				var debuggableAttribute = attribute as DebuggableAttribute;
				if (debuggableAttribute != null)
				{
					// JIT tracking is enabled when the assembly was built with debugging; no
					// attribute means false.
					return debuggableAttribute.IsJITTrackingEnabled;
				}
			}
			return false;
		}

		/// <summary>
		/// Check whether a particular library is available.
		/// </summary>
		/// <param name="fileName">The file to test for.</param>
		/// <returns>A boolean value.</returns>
		public static bool CheckLibraryAvailable(string fileName)
		{
			// The library is loaded only to test its presence and freed right away.
			IntPtr lib = LoadLibrary(fileName);

			bool valid = lib != System.IntPtr.Zero;

			if (valid)
			{ FreeLibrary(lib); }

			return valid;
		}
	}
}
