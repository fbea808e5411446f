/*
 * Holds the puzzle catalogue. The ContentManager constructor deserializes the item list from an
 * XML file under the content root, then calls Load on each item. Load works out the item's tile
 * grid, creates its SavedPuzzle and loads its thumbnail texture. Callers then look puzzles up by
 * name and collect the SavedPuzzle records that show progress.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Arranger
{
        public class PuzzleList: ICloneable
        {
            private List<PuzzleListItem> puzzleItems;

            public PuzzleList()
            {
                puzzleItems = new List<PuzzleListItem>();
            }
            /// <summary>
            /// Reads &lt;RootDirectory&gt;/StoneSurgeryList.xml as a List&lt;PuzzleListItem&gt;.
            /// Only the XML-visible properties come from the file; ThumbTexture and SavedPuzzle are
            /// XmlIgnore and are filled in by Load.
            /// </summary>
            public PuzzleList(ContentManager contentManager)
            {
                string rootDirectory = contentManager.RootDirectory;
                string itemPath= rootDirectory+"/StoneSurgeryList.xml";


                using XmlReader reader = XmlReader.Create(itemPath);
                XmlSerializer serializer = new XmlSerializer(typeof(List<PuzzleListItem>));

                puzzleItems = (List<PuzzleListItem>)serializer.Deserialize(reader);
                // Every item must be loaded before use, because Load is what creates the
                // SavedPuzzle that PuzzlesToSave and UpdateValues read.
                foreach (PuzzleListItem item in puzzleItems)
                {
                    item.Load(contentManager);
                }
                // The reader is closed after every item has loaded, or by the using when one throws.
                reader.Close();


            }
            public List<PuzzleListItem> PuzzleItems
            {
                get { return puzzleItems; }
                set { puzzleItems = value; }
            }

            /// <summary>
            /// The copy is handed this same list object rather than a new list, so adding or
            /// removing items through either PuzzleList changes both.
            /// </summary>
            public object Clone()
            {
                PuzzleList tempList = new PuzzleList();
                tempList.PuzzleItems = this.PuzzleItems;
                return tempList;
            }

            /// <summary>
            /// Scans the items in list order and returns the first one whose Name equals the
            /// argument, or null when no item matches.
            /// </summary>
            public PuzzleListItem GetPuzzleByName(string name)
            {
                foreach (PuzzleListItem item in puzzleItems)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }

            /// <summary>
            /// Keeps only records with progress, meaning more than zero moves or more than zero
            /// time. A puzzle where both are zero is left out.
            /// </summary>
            public List<SavedPuzzle> PuzzlesToSave()
            {
                List<SavedPuzzle> puzzles = new List<SavedPuzzle>();

                foreach (PuzzleListItem item in puzzleItems)
                {
                    if (item.SavedPuzzle.Moves > 0 || item.SavedPuzzle.TimeTicks > 0)
                    {
                        puzzles.Add(item.SavedPuzzle);
                    }
                }
                return puzzles;
            }



        }
        public class PuzzleListItem : ICloneable
    {
        private string name;                //must match file names
        private string printName;
        private string textures;
        /// <summary>
        /// Read as [width, height]: Load divides index 0 of the texture size by index 0 of the tile
        /// size, and index 1 by index 1.
        /// </summary>
        private int[] tileSize;             //size of the individual tiles
        private int[] textureSize;          //size of the texture (obvious, I know, but needed to calc out the number of tiles a puzzle needs)
        private int puzzleOption;           //how the puzzle is arranged, 1 is tall
        private long[] medalMaxTime;
        private Texture2D thumbTexture;
        private SavedPuzzle savedPuzzle;


        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it creates each item and then sets
        /// the public properties from the XML.
        /// </summary>
        public PuzzleListItem()
        {

        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }


        public string PrintName
        {
            get { return printName; }
            set { printName = value; }
        }


        public string Textures
        {
            get { return textures; }
            set { textures = value; }
        }


        public int[] TileSize
        {
            get { return tileSize; }
            set { tileSize = value; }
        }


        public int[] TextureSize
        {
            get { return textureSize; }
            set { textureSize = value; }
        }


        public int PuzzleOption
        {
            get { return puzzleOption; }
            set { puzzleOption = value; }
        }


        public long[] MedalMaxTime
        {
            get { return medalMaxTime; }
            set { medalMaxTime = value; }
        }


        [XmlIgnoreAttribute]
        public Texture2D ThumbTexture
        {
            get { return thumbTexture; }
            set { thumbTexture = value; }
        }

        [XmlIgnoreAttribute]
        public SavedPuzzle SavedPuzzle
        {
            get { return savedPuzzle; }
            set { savedPuzzle = value; }
        }

        /// <summary>
        /// The arrays, SavedPuzzle and texture are reference types, so the clone shares those
        /// objects with this item.
        /// </summary>
        public object Clone()
        {
            PuzzleListItem tempClone = new PuzzleListItem();
            tempClone.name = this.Name;
            tempClone.printName = this.PrintName;
            tempClone.medalMaxTime = this.MedalMaxTime;
            tempClone.tileSize = this.TileSize;
            tempClone.textureSize = this.TextureSize;
            tempClone.puzzleOption = this.PuzzleOption;
            tempClone.savedPuzzle = SavedPuzzle;
            tempClone.thumbTexture = ThumbTexture;
            return tempClone;
        }

        /// <summary>
        /// Grid size is the texture size divided by the tile size on each axis, with integer
        /// division. For example, a 1024x768 texture with 128x128 tiles gives 8x6, and PuzzleOption
        /// 1 swaps that to 6x8. A zero tile size throws DivideByZeroException.
        /// </summary>
        public void Load(ContentManager contentManager)
        {
            int width = this.textureSize[0] / tileSize[0];
            int height = this.textureSize[1] / tileSize[1];
            Point gridSize = new Point(width, height);
            if (puzzleOption == 1) //tall
            {
                gridSize = new Point(height, width);
            }
            // Each call replaces savedPuzzle with a fresh record for this name and grid, so
            // calling Load again drops any progress the old record held.
            savedPuzzle = new SavedPuzzle(name, gridSize);

            // The thumbnail asset path is Puzzles/<Name>/<Name>, so Name must match both the
            // folder and the asset name.
            thumbTexture = contentManager.Load<Texture2D>(Path.Combine("Puzzles", Name + "/" + Name));
            UpdateValues();
        }

        /// <summary>
        /// Passes this item to SavedPuzzle.UpdateResults. It needs Load to have run first, since
        /// savedPuzzle is null until then.
        /// </summary>
        public void UpdateValues()
        {
            savedPuzzle.UpdateResults(this);
        }
    }
}
