/*
 * Bundles an item's name, frame and index with a use callback that takes a float array; the
 * constructor sets all four.
 */
using System;
using Microsoft.Xna.Framework;
namespace NowherePatrol.Entities
{
    public struct Item
    {
        public string name;
        public Action<float[]> use;
        public int frame;
        public int index;
        public Item(string name, int frame, int index, Action<float[]> use)
        {
            this.name = name;
            this.frame = frame;
            this.use = use;
            this.index = index;
        }
    }
}
