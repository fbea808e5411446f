/*
 * Stores one puzzle's saved progress: tile layout, per-tile rotations, moves and elapsed ticks,
 * held in public fields that XmlSerializer reads and writes through the parameterless constructor.
 * InitializeGrid builds the layout; CalculateScore and UpdateResults then grade it against the
 * item's rotation option and medal times and fill the display strings.
 */
using System;
using System.Collections.Generic;
using Arranger;
using Microsoft.Xna.Framework;

public sealed class SavedPuzzle
{
    public string PuzzleName;
    public long Moves;
    public long TimeTicks;
    /// <summary>
    /// Indexed [x][y]. Tile value v belongs at x = v / height, y = v % height; in a 3x2 grid, tile
    /// 3 belongs at (1,1).
    /// </summary>
    public int[][] Tiles;
    public float[][] Rotations;
    public int MedalTier;
    public string TimeText;
    public string ScoreText;

    public SavedPuzzle(string puzzleName, Point gridSize)
    {
        PuzzleName = puzzleName;
        TimeTicks = 0L;
        InitializeGrid(gridSize);
    }

    public SavedPuzzle()
    {
    }

    public void InitializeGrid(Point gridSize)
    {
        Moves = 0L;
        Tiles = new int[gridSize.X][];
        for (int x = 0; x < gridSize.X; x++)
        {
            Tiles[x] = new int[gridSize.Y];
        }
        Rotations = new float[gridSize.X][];
        for (int x = 0; x < gridSize.X; x++)
        {
            Rotations[x] = new float[gridSize.Y];
        }

        // Shuffling deals each number 0 to X*Y-1 exactly once in random order. Without shuffling,
        // every cell is set to -1.
        if (GameManager.ShuffleTiles)
        {
            List<int> remaining = new List<int>();
            for (int i = 0; i < gridSize.X * gridSize.Y; i++)
            {
                remaining.Add(i);
            }
            for (int x = 0; x < gridSize.X; x++)
            {
                for (int y = 0; y < gridSize.Y; y++)
                {
                    int pick = RandomHelper.SharedRandom().Next(0, remaining.Count);
                    Tiles[x][y] = remaining[pick];
                    remaining.RemoveAt(pick);
                }
            }
            return;
        }

        for (int x = 0; x < gridSize.X; x++)
        {
            for (int y = 0; y < gridSize.Y; y++)
            {
                Tiles[x][y] = -1;
            }
        }
    }

    public float CalculateScore(PuzzleListItem item)
    {
        float tileCount = Tiles.Length * Tiles[0].Length;
        float correctCount = 0f;
        for (int x = 0; x < Tiles.Length; x++)
        {
            for (int y = 0; y < Tiles[0].Length; y++)
            {
                float targetRotation = 0f;
                // Option 1 means a tile counts as correct when its rotation magnitude is within
                // 0.1 radians of π/2; otherwise the target is 0.
                if (item.PuzzleOption == 1)
                {
                    targetRotation = MathHelper.PiOver2;
                }
                int tile = Tiles[x][y];
                float rotation = Rotations[x][y];
                if (Math.Abs(rotation) <= targetRotation + 0.1f && Math.Abs(rotation) >= targetRotation - 0.1f && tile / Tiles[0].Length == x && tile % Tiles[0].Length == y)
                {
                    correctCount++;
                }
            }
        }
        // Percentage of tiles that are in place and correctly rotated, so 3 of 4 gives 75.
        return correctCount / tileCount * 100f;
    }

    public void UpdateResults(PuzzleListItem item)
    {
        // Tiers are checked from the tightest time down, with 1 as the best. A zero time, or one
        // over every threshold, leaves MedalTier unchanged.
        if (TimeTicks > 0L)
        {
            if (TimeTicks <= item.MedalMaxTime[0])
            {
                MedalTier = 1;
            }
            else if (TimeTicks <= item.MedalMaxTime[1])
            {
                MedalTier = 2;
            }
            else if (TimeTicks <= item.MedalMaxTime[2])
            {
                MedalTier = 3;
            }
        }
        int score = (int)CalculateScore(item);
        ScoreText = score.ToString() + ResourceStrings.GetString(-921619538);
        // For spans under one day, the first eight characters of TimeSpan.ToString are hh:mm:ss.
        TimeText = TimeSpan.FromTicks(TimeTicks).ToString().Substring(0, 8);
    }
}
