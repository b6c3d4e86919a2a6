// Stand-in for Unity.Mathematics: the int2 and int3 vectors that the game's storage writes field by field.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2
    {
        public int x;
        public int y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    [Serializable]
    public struct int3
    {
        public int x;
        public int y;
        public int z;

        public int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
