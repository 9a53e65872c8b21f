/*
 * Builds a palette of at most 236 colours for an image by octree quantization, then maps colours
 * to their palette index. The constructor feeds every pixel from a BitmapReader into a tree in
 * which bit d of the green, red and blue values picks the child at depth d. Whenever the leaves
 * exceed the limit, the deepest branch is collapsed. CreateColorPalette must run before GetIndex,
 * since it numbers the leaves whose numbers GetIndex returns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Solveto.Drawing.Imaging
{
	#region Class ColorQuantizer
	internal class ColorQuantizer
	{
		#region Class ColorNode
		private class ColorNode
		{
			#region Variables
			static byte[] BitIndexToMask = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };
			#endregion

			#region Variables
			public bool IsLeaf;
			public uint PixelCount;
			public uint RedSum;
			public uint GreenSum;
			public uint BlueSum;
			public ColorNode Next;
			public ColorNode[] Child = new ColorNode[8];
			public byte ColorIndex;
			#endregion

			#region Properties

			/// <summary>
			/// A leaf's colour is the average of all pixels merged into it.
			/// </summary>
			public byte R { get { return (byte)(RedSum / PixelCount); } }
			public byte G { get { return (byte)(GreenSum / PixelCount); } }
			public byte B { get { return (byte)(BlueSum / PixelCount); } }

			public Color Color { get { return Color.FromArgb(R, G, B); } }

			#endregion
			
			#region Static methods

			public static int IndexOf(Color color, int level)
			{
				int nShift = 7 - level;
				int nMask = BitIndexToMask[level];
				// Takes bit 'level', counted from the top of each channel, into a 0-7 child slot;
				// for example, level 0 with R=200, G=100, B=255 gives 0<<2 | 1<<1 | 1 = 3.
				int index =
					((color.G & nMask) >> nShift) << 2 |
					((color.R & nMask) >> nShift) << 1 |
					((color.B & nMask) >> nShift);
				return index;
			}
			#endregion
			
			#region Methods

			// Merge all Children into one
			public int RemoveLeaves()
			{
				uint nRedSum = 0;
				uint nGreenSum = 0;
				uint nBlueSum = 0;
				int result = 0;
				for (int i = 0; i < Child.Length; i++)
				{
					ColorNode child = Child[i];
					if (child != null)
					{
						nRedSum += child.RedSum;
						nGreenSum += child.GreenSum;
						nBlueSum += child.BlueSum;
						PixelCount += child.PixelCount;
						Child[i] = null;
						result++;
					}
				}
				IsLeaf = true;
				// The node itself becomes one leaf, so the net loss is the number of children
				// minus one; three children reduce LeafCount by 2.
				result--;
				RedSum = nRedSum;
				GreenSum = nGreenSum;
				BlueSum = nBlueSum;
				return result;
			}
			// Build the color index
			public void Fill(Color[] colors, ref byte index)
			{
				// Leaves are numbered depth-first in child-slot order, and each stores its number
				// so GetIndex returns the matching palette entry.
				if (IsLeaf)
				{
					colors[index] = Color;
					ColorIndex = index;
					index++;
				}
				else for (int i = 0; i < Child.Length; i++)
				{
					ColorNode child = Child[i];
					if (child != null)
						child.Fill(colors, ref index);
				}
			}

			// Find the matching leaf node
			public ColorNode Find(Color color)
			{
				ColorNode node = this;
				int level = 0;
				while (!node.IsLeaf)
				{
					int index = IndexOf(color, level);
					node = node.Child[index];
					level++;
				}
				return node;
			}
			#endregion
		}
		#endregion

		#region Static members
		public static ImagePixelEventHandler ImagePixelConverter = new ImagePixelEventHandler(ImagePixelConvert);


		private static void ImagePixelConvert(object sender, ImagePixelEventArgs e)
		{
			e.ByteValue = e.ColorQuantizer.GetIndex(e.Color);
		}
		#endregion

		#region Variables
		private ColorNode Tree;
		private int LeafCount;
		/// <summary>
		/// Holds one list per tree level of nodes that still have children, newest first; only
		/// levels 0 to 7 get entries, because level 8 nodes are leaves.
		/// </summary>
		private ColorNode[] ReducibleNodes = new ColorNode[9];
		private int MaxColors = 256 - 20;
		private int ColorBits = 8;
		#endregion
		
		#region Constructor
		public ColorQuantizer(BitmapReader reader)
		{
			Add(reader);
		}
		#endregion

		#region Methods
		private void Add(BitmapReader reader)
		{
			while (reader.MoveToNextY())
			{
				while (reader.MoveToNextX())
				{
					Add(reader.Color);
					// Reducing after every pixel keeps the leaf count at or below MaxColors
					// throughout.
					ReduceTree();
				}
			}
		}

		private ColorNode Add(Color color)
		{
			return Add(ref Tree, color, 0);
		}
		
		private ColorNode Add(ref ColorNode node, Color color, int level)
		{
			if (node == null)
				node = CreateNode(level);
			if (node.IsLeaf)
			{
				node.PixelCount++;
				node.RedSum += color.R;
				node.GreenSum += color.G;
				node.BlueSum += color.B;
				return node;
			}
			else
			{
				int index = ColorNode.IndexOf(color, level);
				return Add(ref node.Child[index], color, level + 1);
			}
		}

		// Create a node
		private ColorNode CreateNode(int level)
		{
			ColorNode node = new ColorNode();
			// Nodes at depth ColorBits (8) are leaves that hold one exact RGB value; shallower
			// nodes are queued as reducible at their level.
			node.IsLeaf = (level == ColorBits);
			if (node.IsLeaf)
			{
				LeafCount++;
			}
			else
			{
				node.Next = ReducibleNodes[level];
				ReducibleNodes[level] = node;
			}
			return node;
		}

		// Collapse the tree until LeafCount <= MaxColors
		private void ReduceTree()
		{
			while (LeafCount > MaxColors)
			{
				// Picks the deepest level that has a reducible node, whose children are then
				// leaves, so the merged colours differ only in the lowest bits examined.
				int i = ReducibleNodes.Length - 2;
				for (; i > 0 && ReducibleNodes[i] == null; i--);
				ColorNode node = ReducibleNodes[i];
				ReducibleNodes[i] = node.Next;
				LeafCount -= node.RemoveLeaves();
			}
		}

		// Get the number of colors found in the tree
		public int ColorCount
		{
			get { return LeafCount; }
		}

		public ColorPalette CreateColorPalette()
		{
			// Indexed palettes have at least two entries; a one-colour image pads the second.
			ColorPalette palette = ColorPalettes.CreateColorPalette(Math.Max(ColorCount, 2));
			Fill(palette.Entries);
			return palette;
		}

		private void Fill(Color[] colors)
		{
      byte index = 0;
			Tree.Fill(colors, ref index);
			// Unused entries, including the padding slot for a one-colour image, are set to black.
			for (int i = index; i < colors.Length; i++)
				colors[i] = Color.Black;
		}

		public byte GetIndex(Color color)
		{
			ColorNode node = Tree.Find(color);
			return node.ColorIndex;
		}
		#endregion
	}
	#endregion
}
