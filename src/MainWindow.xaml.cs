/*
 * A match-three board game: a loaded text file supplies an 8×8 board of colour digits, followed by
 * one line of refill digits per column. Left-clicking selects a tile, and a second click on an
 * edge-adjacent tile of a different fill swaps their fills. checkSurroundings then looks for runs
 * of three around both tiles, adding to the score and collecting the matched cells in
 * DestroyLocations. If anything matched, DestroyBlocks drops each column down and refills its top
 * from that column's sequence; otherwise the swap is reversed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using System.Windows.Input;

namespace WpfApplication1
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigning through this property also updates ScoreBlock, so each increment made by
        /// checkSurroundings shows at once.
        /// </summary>
        public int score
        {
            get { return Score; }
            set { Score = value; ScoreBlock.Text = Score.ToString(); }
        }
        /// <summary>
        /// Writing this field directly does not refresh the displayed score.
        /// </summary>
        int Score = 0;
        /// <summary>
        /// Holds the raw bytes of the last opened file, so Button_Click_1 can rebuild the board
        /// without asking for the file again.
        /// </summary>
        MemoryStream file = new MemoryStream();
        /// <summary>
        /// Indexed [column, row], with [0,0] at the top-left.
        /// </summary>
        Ellipse[,] tiles = new Ellipse[8, 8];
        /// <summary>
        /// One list of colour codes per column, read from the lines after the board, used to refill
        /// that column's top cell.
        /// </summary>
        List<List<int>> dataForFill = new List<List<int>>();
        /// <summary>
        /// Per-column read position into dataForFill; it wraps back to 0 at the end of the list.
        /// </summary>
        int[] lastFills = new int[8];
        /// <summary>
        /// The first clicked tile, marked with a gold border; null while nothing is selected.
        /// </summary>
        Ellipse selected;
        /// <summary>
        /// Distinct cells matched during one swap; DestroyBlocks consumes and clears them.
        /// </summary>
        List<Vector2> DestroyLocations = new List<Vector2>();

        public MainWindow()
        {
            InitializeComponent();
            // All eight lists exist before any load, because LoadData only clears them and indexes
            // columns 0 to 7.
            for (int i = 0; i < 8; i++)
            {
                dataForFill.Add(new List<int>());
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dia = new OpenFileDialog();
            // ShowDialog returns bool?, so cancelling leaves the current board and file untouched.
            if (dia.ShowDialog() != true) return;
            // Truncating before copying keeps bytes of an earlier, longer file from trailing the
            // new contents.
            file.SetLength(0);
            using (Stream s = dia.OpenFile()) s.CopyTo(file);
            LoadData();                                                       
        }

        void LoadData()
        {
            // Resetting lastFills makes every column's refill start again from its first code.
            gameGrid.Children.Clear();
            selected = null;
            lastFills = new int[8];
            // A single-byte code page gives one char per byte, which keeps the fixed offsets below
            // valid.
            string text = Encoding.GetEncoding(1252).GetString(file.ToArray());//0 top-left corner
            int match = -1;
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)//lengte
                {
                    // Each board line is 8 digits plus \r\n, so row y starts at y*10; for example,
                    // x=3, y=2 reads index 23. A non-digit character leaves that cell without a
                    // new ellipse, and text shorter than the board throws here.
                    if (int.TryParse(text[y * 10 + x].ToString(), out match))
                    {
                        Border border = new Border();
                        border.BorderThickness = new Thickness(2);
                        border.SetValue(Grid.RowProperty, y);
                        border.SetValue(Grid.ColumnProperty, x);
                        // The border matches the background, so it is invisible until the tile is
                        // selected.
                        border.BorderBrush = gameGrid.Background;

                        Ellipse ellipse = new Ellipse();
                        ellipse.MouseLeftButtonDown += Block_MouseLeftButtonDown;
                        ellipse.MouseRightButtonDown += Block_MouseRightButtonDown;

                        // Codes 1 to 6 pick a colour; 0 and 7 to 9 fall to the default and become
                        // red, like 1.
                        switch (match)
                        {
                            case 1:
                                ellipse.Fill = new SolidColorBrush(Colors.Red);
                                break;
                            case 2:
                                ellipse.Fill = new SolidColorBrush(Colors.Green);
                                break;
                            case 3:
                                ellipse.Fill = new SolidColorBrush(Colors.Blue);
                                break;
                            case 4:
                                ellipse.Fill = new SolidColorBrush(Colors.White);
                                break;
                            case 5:
                                ellipse.Fill = new SolidColorBrush(Colors.Yellow);
                                break;
                            case 6:
                                ellipse.Fill = new SolidColorBrush(Colors.Violet);
                                break;
                            default:
                                ellipse.Fill = new SolidColorBrush(Colors.Red);
                                break;
                        }
                        border.Child = ellipse;
                        gameGrid.Children.Add(border);
                        tiles[x, y] = ellipse;
                    }
                }
            }

            // 80 = 8 lines × 10 chars, the first character after the board.
            int start = 80;
            int toAdd = 0;
            dataForFill[toAdd].Clear();
            // Each following line lists one column's codes: \r moves on to the next column and \n
            // is skipped. Reading stops at the first other character or at the end. For example,
            // "123\r\n45" gives column 0 {1,2,3} and column 1 {4,5}.
            while (start < text.Length && (int.TryParse(text[start].ToString(), out match) || text[start] == '\r' || text[start] == '\n'))
            {
                if (text[start] == '\r')
                {
                    toAdd += 1;
                    // Only eight lists exist, so the \r that ends the eighth line must not clear a
                    // ninth.
                    if (toAdd != 8) dataForFill[toAdd].Clear();
                }
                else if (text[start] == '\n') ;
                else
                {
                    dataForFill[toAdd].Add(match);
                }
                start++;
            }
        }
        /// <summary>
        /// Cancels the selection and hides its border; does nothing when no tile is selected.
        /// </summary>
        void Block_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (selected == null) return;
            (selected.Parent as Border).BorderBrush = gameGrid.Background;
            selected = null;
        }
        private void Block_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Ellipse clickedBlock = (sender as Ellipse);
            if (selected == null)
            {
                selected = clickedBlock;
                (selected.Parent as Border).BorderBrush = new SolidColorBrush(Colors.Gold);
            }
            else
            {
                // Brushes are compared by reference, so clicking the selected tile again returns
                // here and it stays selected.
                if (selected.Fill == clickedBlock.Fill)
                    return;
                Vector2 newTile = new Vector2((int)(clickedBlock.Parent as Border).GetValue(Grid.ColumnProperty), (int)(clickedBlock.Parent as Border).GetValue(Grid.RowProperty));
                Vector2 oldtile = new Vector2((int)(selected.Parent as Border).GetValue(Grid.ColumnProperty), (int)(selected.Parent as Border).GetValue(Grid.RowProperty));
                // Allows same row with columns at most 1 apart, or same column with rows at most 1
                // apart. (3,4) and (4,4) may swap; (3,4) and (4,5) may not.
                if (Math.Abs(newTile.x - oldtile.x) <= 1 && oldtile.y - newTile.y == 0 || Math.Abs(oldtile.y - newTile.y) <= 1 && (newTile.x - oldtile.x) == 0)//check ready for swap
                {
                    Brush copy = clickedBlock.Fill;

                    clickedBlock.Fill = selected.Fill;
                    selected.Fill = copy;

                    // Checks around both swapped cells, then again around each matched neighbour
                    // so that runs longer than three are also collected.
                    checkAllSurroundings(checkSurroundings(newTile.x, newTile.y));
                    checkAllSurroundings(checkSurroundings(oldtile.x, oldtile.y));

                    // With no match, the fills are swapped back and nothing is scored from the
                    // board change.
                    if (DestroyLocations.Count != 0)
                    {
                        DestroyBlocks();
                    }
                    else
                    {
                        copy = clickedBlock.Fill;

                        clickedBlock.Fill = selected.Fill;
                        selected.Fill = copy;
                    }
                    (selected.Parent as Border).BorderBrush = gameGrid.Background;
                    selected = null;
                }
            }
        }
        void DestroyBlocks()
        {
            // Upper cells are handled first, so a lower cell shifted later pulls down colours that
            // are already updated. Destroying (2,3) copies row 2 into 3, row 1 into 2 and row 0
            // into 1, then refills row 0.
            foreach (Vector2 tile in DestroyLocations.OrderBy(t => t.y))
            {
                for (int i = 0; i < tile.y; i++)
                {
                   // SolidColorBrush.ToString gives "#AARRGGBB"; offsets 3, 5 and 7 take R, G and
                   // B, and the new colour is fully opaque.
                   tiles[tile.x, tile.y - i].Fill = new SolidColorBrush(Color.FromRgb(
                        byte.Parse(tiles[tile.x, tile.y - i - 1].Fill.ToString().Substring(3, 2), NumberStyles.HexNumber),//R
                        byte.Parse(tiles[tile.x, tile.y - i - 1].Fill.ToString().Substring(5, 2), NumberStyles.HexNumber),//G
                        byte.Parse(tiles[tile.x, tile.y - i - 1].Fill.ToString().Substring(7, 2), NumberStyles.HexNumber)));//B 
                }
                resetTile(new Vector2(tile.x, 0));
            }
            DestroyLocations.Clear();
        }
        void switchTiles(Vector2 dir, Vector2 tile)
        {
            Brush tile1 = tiles[tile.x, tile.y].Fill;
            tile.x += dir.x;
            tile.y += dir.y;
            Brush tile2 = tiles[tile.x, tile.y].Fill;     
            Brush copy = tile1;
            tile1 = tile2;
            tile2 = copy;
        }
        /// <summary>
        /// Gives the cell the next colour from its column's refill sequence.
        /// </summary>
        void resetTile(Vector2 tile)
        {
            tiles[tile.x, tile.y].Fill = GetNextBlock(tile.x);
        }
        Brush GetNextBlock(int column)
        {
            SolidColorBrush solidColorBrush;
            // An empty refill list for this column throws here.
            switch (dataForFill[column][lastFills[column]])
            {
                case 1:
                    solidColorBrush = new SolidColorBrush(Colors.Red);
                    break;
                case 2:
                    solidColorBrush = new SolidColorBrush(Colors.Green);
                    break;
                case 3:
                    solidColorBrush = new SolidColorBrush(Colors.Blue);
                    break;
                case 4:
                    solidColorBrush = new SolidColorBrush(Colors.White);
                    break;
                case 5:
                    solidColorBrush = new SolidColorBrush(Colors.Yellow);
                    break;
                case 6:
                    solidColorBrush = new SolidColorBrush(Colors.Violet);
                    break;
                default:
                    solidColorBrush = new SolidColorBrush(Colors.Red);
                    break;
            }
            lastFills[column]++;
            if (lastFills[column] >= dataForFill[column].Count) lastFills[column] = 0;
            return solidColorBrush;
        }

        void checkAllSurroundings(Vector2[] input)
        {
            // Null means the centre cell matched nothing.
            if (input == null)
                return;
            foreach (Vector2 vec in input)
            {
                // The returned array is ignored; only the score and DestroyLocations changes
                // matter, and the expansion goes one level deep.
                checkSurroundings(vec.x, vec.y);
            }
        }
        Vector2[] checkSurroundings(int x, int y)
        {
            List<Vector2> adds = new List<Vector2>();
            // A cell whose character was not a digit has no ellipse.
            if (tiles[x, y] == null) return null;
            // Colours are compared through ToString because equal colours are held in separate
            // brush objects.
            Brush tile = tiles[x, y].Fill;

            // The bounds keep every neighbour index within 0..7. Each of the six patterns (two
            // right, two left, two down, two up, centred vertical, centred horizontal) adds 3, so
            // the middle of five in a row scores three times.
            if (x < 6)
            {
                if (tiles[x + 1, y].Fill.ToString() == tile.ToString() && tiles[x + 2, y].Fill.ToString() == tile.ToString())
                {
                    score += 3;
                    adds.AddRange(new Vector2[] { new Vector2(x + 1, y), new Vector2(x + 2, y) });
                }
            }
            if (x > 1)
            {
                if (tiles[x - 1, y].Fill.ToString() == tile.ToString() && tiles[x - 2, y].Fill.ToString() == tile.ToString())
                {
                    score += 3;
                    adds.AddRange(new Vector2[] { new Vector2(x - 1, y), new Vector2(x - 2, y) });
                }
            }
            if (y < 6)
            {
                if (tiles[x, y + 1].Fill.ToString() == tile.ToString() && tiles[x, y + 2].Fill.ToString() == tile.ToString())
                {
                    score += 3;
                    adds.AddRange(new Vector2[] { new Vector2(x, y + 1), new Vector2(x, y + 2) });
                }
            }
            if (y > 1)
            {
                if (tiles[x, y - 1].Fill.ToString() == tile.ToString() && tiles[x, y - 2].Fill.ToString() == tile.ToString())
                {
                    score += 3;
                    adds.AddRange(new Vector2[] { new Vector2(x, y - 1), new Vector2(x, y - 2) });
                }
            }
            if (y > 0 && y < 7)
            {
                if (tiles[x, y - 1].Fill.ToString() == tile.ToString() && tiles[x, y + 1].Fill.ToString() == tile.ToString())
                {
                    score += 3;
                    adds.AddRange(new Vector2[] { new Vector2(x, y - 1), new Vector2(x, y + 1) });
                }
            }
            if (x > 0 && x < 7)
            {
                if (tiles[x - 1, y].Fill.ToString() == tile.ToString() && tiles[x + 1, y].Fill.ToString() == tile.ToString())
                {
                    score += 3;
                    adds.AddRange(new Vector2[] { new Vector2(x + 1, y), new Vector2(x - 1, y) });
                }
            }
            if (adds.Count == 0)
                return null;
            foreach (Vector2 i in adds)
            {
                // Vector2 is a struct compared field by field, so a cell is never listed twice.
                if (!DestroyLocations.Contains(i)) DestroyLocations.Add(i);
            }
            // The centre cell is recorded only when some pattern matched.
            if (!DestroyLocations.Contains(new Vector2(x, y))) DestroyLocations.Add(new Vector2(x, y));
            return adds.ToArray();
        }

        /// <summary>
        /// Replays the last loaded file from memory with the score set to zero.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            score = 0;
            LoadData();
        }
        /// <summary>
        /// Mutable pair of column x and row y.
        /// </summary>
        private struct Vector2
        {
            public Vector2(int _x, int _y)
            {
                x = _x;
                y = _y;
            }
            public int x;
            public int y;
        }
    }
}
