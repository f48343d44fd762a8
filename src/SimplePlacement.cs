/*
 * Records the result of trying to place an activity: whether it was placed, the head and tail
 * positions, and the consumptions taken there.
 */
using System.Collections.Generic;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// Head and Tail default to INVALID (-1), so a result built from the flag alone reports -1 for
    /// both. ToString prints the flag and the range, for example True:3～7.
    /// </summary>
    public class SimplePlacement
    {
        /// <summary>
        /// 未確定（配置可能位置が見付からない）
        /// </summary>
        internal const int INVALID = -1;

        /// <summary>
        /// 配置済みか
        /// </summary>
        internal bool Placed;
        /// <summary>
        /// 配置されている先頭
        /// </summary>
        internal int Head;
        /// <summary>
        /// 配置されている最終
        /// </summary>
        internal int Tail;
        /// <summary>
        /// 消費資源
        /// </summary>
        internal IEnumerable<SimpleConsumption> Consumptions;

        internal SimplePlacement(bool placed, int head = INVALID, int tail = INVALID, IEnumerable<SimpleConsumption> consumptions = null)
        {
            Placed = placed;
            Head = head;
            Tail = tail;
            Consumptions = consumptions;
        }

        public override string ToString()
        {
            return $"{Placed}:{Head}～{Tail}";
        }
    }
}
