/*
 * Generates a grid maze. Each cell stores only whether its right and bottom walls are open.
 * generate zeroes a fresh grid so every wall starts closed and every cell unvisited. It then
 * carves passages with a randomized depth-first walk from (0, 0), prints the result, and opens 30%
 * of the remaining closed interior walls at random. The fixed seed makes the same size always
 * produce the same layout. setOpen and getOpen turn the four directions into the right and bottom
 * flags of either the cell itself or its left or upper neighbour. generate must run first, since
 * the map exists only after that.
 */
using UnityEngine;
using System;

public unsafe class LevelGeneratorSystem
{
    /// <summary>
    /// A wall on a cell's left or top side is stored as the right or bottom flag of the
    /// neighbouring cell.
    /// </summary>
    private UnManagedArray2D<Cell> map;

    public int width => map.width;
    public int height => map.height;

    /// <summary>
    /// Replaces any earlier map on each call.
    /// </summary>
    public void generate(int width, int height)
    {
        map = new UnManagedArray2D<Cell>(width, height);
        // Zeroing leaves every bool false, which means each cell is unvisited with both its right
        // and bottom walls closed.
        map.zeroMemory();
        // The fixed seed makes the output deterministic for a given width and height.
        var random = new System.Random(12345);
        var directions = new Direction[]
        {
            Direction.Up,
            Direction.Down,
            Direction.Left,
            Direction.Right,
        };
        
        // Recursive depth-first carving. One call runs per cell, so recursion depth can reach
        // width * height on a long corridor.
        void run(int x, int y)
        {
            map.get(x, y)->visited = true;
            // Each call shuffles its own copy. If the array were shared, nested calls would
            // reorder it while this loop is still going through it.
            var localDirections = (Direction[])directions.Clone();
            SUtil.shuffle(localDirections, random);
            foreach (var direction in localDirections)
            {
                var newX = x;
                var newY = y;
                switch (direction)
                {
                    // Up decreases y, so row 0 is the top row, which matches the order draw prints
                    // in.
                    case Direction.Up: newY--; break;
                    case Direction.Down: newY++; break;
                    case Direction.Right: newX++; break;
                    case Direction.Left: newX--; break;
                }

                // A neighbour is entered only if it has never been visited. That makes the carved
                // passages a spanning tree: every cell is reachable, with exactly width * height -
                // 1 openings.
                if (map.isPointValid(newX, newY) && !map.get(newX, newY)->visited)
                {
                    setOpen(x, y, direction, true);
                    run(newX, newY);
                }
            }
        }

        run(0, 0);
        // Prints the tree maze before the extra walls are removed.
        draw();
        
        // Knock down a share of the remaining walls
        
        var closedWalls = 0;

        // Counts only cells outside the last row and column. The random picks below draw from this
        // same region. For example, a 10 by 10 grid checks 81 cells and 162 wall flags.
        for (var y = 0; y < map.height - 1; y++)
        for (var x = 0; x < map.width - 1; x++)
        {
            var cell = map.get(x, y);
            if (!cell->openBottom) closedWalls++;
            if (!cell->openRight) closedWalls++;
        }

        // For example, 120 closed walls gives 36 to remove, truncated toward zero.
        var wallsToKnockDown = (int)(closedWalls * 0.3f);
        
        var i = 0;
        // i goes up only when a wall actually changes. A pick that lands on an already open wall
        // is redrawn without counting.
        while (i < wallsToKnockDown)
        {
            var x = random.Next(map.width - 1);
            var y = random.Next(map.height - 1);
            var right = random.Next(2) == 0;
            
            var cell = map.get(x, y);
            if (right)
            {
                if (cell->openRight) continue;
                
                cell->openRight = true;
            }
            else
            {
                if (cell->openBottom) continue;
                
                cell->openBottom = true;
            }
            
            i++;
        }
    }

    /// <summary>
    /// Right and Down write the cell's own flag. Left and Up write the neighbour's flag, and throw
    /// if that neighbour lies outside the grid.
    /// </summary>
    void setOpen(int x, int y, Direction direction, bool value)
    {

        switch (direction)
        {
            case Direction.Right: map.get(x, y)->openRight = value; break;
            case Direction.Down: map.get(x, y)->openBottom = value; break;
            case Direction.Left:
                if (!map.isPointValid(x - 1, y)) throw new Exception();
                map.get(x - 1, y)->openRight = value;
                break;
            case Direction.Up:
                if (!map.isPointValid(x, y - 1)) throw new Exception();
                map.get(x, y - 1)->openBottom = value;
                break;
        }
    }

    /// <summary>
    /// Each cell prints two characters on each of two lines. The top line is a space, then '#' if
    /// the right wall is closed. The bottom line is the bottom wall, then a '#' corner. A fully
    /// closed cell draws " #" above "##".
    /// </summary>
    public void draw()
    {
        for (var y = 0; y < map.height; y++)
        {
            for (var x = 0; x < map.width; x++)
            {
                Console.Write(' ');
                Console.Write(map.get(x, y)->openRight ? ' ' : '#');
            }

            Console.WriteLine();
            for (var x = 0; x < map.width; x++)
            {
                Console.Write(map.get(x, y)->openBottom ? ' ' : '#');
                Console.Write('#');
            }
            
            Console.WriteLine();
        }
        
        Console.WriteLine();
    }
    
    /// <summary>
    /// Left and Up return false at the top or left edge instead of throwing. On the right column
    /// and bottom row, the Right and Down flags stay false, because neither carving nor knock-down
    /// ever opens them.
    /// </summary>
    public bool getOpen(int x, int y, Direction direction)
    {
        switch (direction)
        {
            case Direction.Right: return map.get(x, y)->openRight;
            case Direction.Down: return map.get(x, y)->openBottom;
            case Direction.Left:
                return map.isPointValid(x - 1, y) && map.get(x - 1, y)->openRight;
            case Direction.Up:
                return map.isPointValid(x, y - 1) && map.get(x, y - 1)->openBottom;
        }

        // Reached only for a Direction value other than the four handled above.
        throw new Exception();
    }
}
