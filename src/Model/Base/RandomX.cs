/*
 * Wraps System.Random behind the replaceable shared instance I, so a seeded Random can be swapped
 * in.
 */
using System;

namespace ETModel
{
    public class RandomX
    {
        public static RandomX I { get; set; } = new RandomX(new Random());

        private readonly Random random;

        public RandomX(Random random)
        {
            this.random = random;
        }

        public int Next(int max) => random.Next(max);

        public int Next(int min, int max) => random.Next(min, max);

        /// <summary>
        /// 按权重随机，返回下标
        /// </summary>
        public int Select(int[] weights)
        {
            var total = 0;
            foreach (var weight in weights)
                total += weight;
            // Max with 1 keeps the argument positive when all weights are 0, which returns index
            // 0. With weights {1,3} and a roll of 2: 2-1=1, then 1-3 is below 0, so index 1.
            var value = random.Next(Math.Max(total, 1));
            for (var i = 0; i < weights.Length; i++)
            {
                value -= weights[i];
                if (value < 0)
                    return i;
            }
            return 0;
        }
    }
}
