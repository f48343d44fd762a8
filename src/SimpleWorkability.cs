using System;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// 作業可能時間を格納するクラス
    /// </summary>
    internal class SimpleWorkability
    {
        /// <summary>
        /// ワークアビリティの長さ
        /// </summary>
        internal int Length { get; }

        /// <summary>
        /// 作業可能数quantity
        /// </summary>
        private int[] Qty { get; set; }

        internal SimpleWorkability(int length)
        {
            this.Length = length;
            this.Qty = new int[this.Length];
        }

        /// <summary>
        /// 開始日から指定日数経過した時点の時間を取得する。
        /// </summary>
        /// <param name="start">指定開始日</param>
        /// <param name="duration">指定した日数</param>
        /// <returns>経過後の日数</returns>
        public int? AddDate(int start, int duration)
        {
            // Moves duration working slots forward or backward, skipping slots with zero capacity;
            // null means the walk left the workability. Example: slots 0..4 with capacity
            // 1,0,1,1,1, AddDate(0, 2) returns 3. Slots before 0 read as zero capacity, so a
            // forward walk from before the workability starts counting at slot 0.
            int startIndex = start;
            int d = duration;

            if (d >= 0)
            {
                while (d > 0)
                {
                    if (startIndex >= this.Qty.Length)
                    {
                        return null;
                    }

                    if (this.GetQty(startIndex) > 0)
                    {
                        d--;
                    }

                    startIndex++;
                }
            }
            else
            {
                while (d < 0)
                {
                    if (startIndex < 1)
                    {
                        return null;
                    }

                    // Going back, the slot just before the current position is tested, so
                    // AddDate(3, -2) over the same slots returns 0.
                    if (this.Qty[startIndex - 1] > 0)
                    {
                        d++;
                    }

                    startIndex--;
                }
            }

            return startIndex;
        }

        public int? AddDate(int? start, int? duration)
        {
            if (start == null || duration == null)
            {
                return null;
            }
            return AddDate((int)start, (int)duration);
        }

        /// <summary>
        /// 二つの時刻の間の作業可能日数を数える
        /// </summary>
        /// <param name="end">終了時点</param>
        /// <param name="start">開始時点</param>
        /// <returns>開始時点から終了時点までの作業可能日数</returns>
        public int SubtractDate(int end, int start)
        {
            if (end < start)
            {
                return -SubtractDate(start, end);
            }

            var days = 0;
            for (var i = start; i < end; i++)
            {
                if (this.Qty[i] > 0)
                {
                    days++;
                }
            }

            return days;
        }

        /// <summary>
        /// 指定時点の作業可能数をセットする
        /// </summary>
        /// <param name="when">指定時点</param>
        /// <param name="qty">セットするQuantity数</param>
        public void SetQty(int when, int qty)
        {
            if (when >= 0 && when < this.Length)
            {
                this.Qty[when] = qty;
            }
        }

        /// <summary>
        /// 指定期間の作業可能数をセットする
        /// </summary>
        /// <param name="start">指定期間の開始時点</param>
        /// <param name="end">指定期間の終了時点</param>
        /// <param name="qty">セットするQuantity数</param>
        public void SetQty(int start, int end, int qty)
        {
            // The range is clamped to the valid slots and includes end.
            var startIdx = Math.Max(start, 0);
            var endIdx = Math.Min(end, this.Length - 1);
            for (var i = startIdx; i <= endIdx; i++)
            {
                this.Qty[i] = qty;
            }
        }

        /// <summary>
        /// 指定時点の作業可能数を加算する
        /// </summary>
        /// <param name="when">指定時点</param>
        /// <param name="qty">加算するQuantity数</param>
        public void AddQty(int when, int qty)
        {
            if (when >= 0 && when < this.Length)
            {
                this.Qty[when] += qty;
            }
        }

        /// <summary>
        /// 指定時点の作業可能数を加算する
        /// </summary>
        /// <param name="when">指定時点</param>
        /// <param name="qty">加算するQuantity数</param>
        public virtual void AddQty(int when, int qty, SimpleScheduled activity)
        {
            AddQty(when, qty);
        }

        /// <summary>
        /// 指定時点の作業可能数を取得する
        /// </summary>
        /// <param name="when">指定時点</param>
        /// <returns>指定時点のQuantity数</returns>
        public int GetQty(int when)
        {
            if (when >= 0 && when < this.Length)
            {
                return this.Qty[when];
            }
            // Outside the workability the capacity reads as zero, which keeps differences of range
            // ends from throwing.
            return 0;
        }

        /// <summary>
        /// 既存のWorkabilityに存在する作業可能数をリセットする
        /// </summary>
        public void ResetQty()
        {
            for (var i = 0; i < this.Length; i++)
            {
                this.Qty[i] = 0;
            }
        }

        /// <summary>
        /// Workabilityの作業可能数を特定の方法で集計する
        /// </summary>
        /// <param name="function">集計式</param>
        /// <returns>集計後の合計値</returns>
        public int GetQtySum(Func<int, int> function)
        {
            if (function == null)
            {
                return this.Qty.Sum();
            }

            return this.Qty.Sum(function);
        }

        public int GetQtyMin(Func<int, int> function)
        {
            if (function == null)
            {
                // Min throws when Length is zero; Sum returns 0.
                return this.Qty.Min();
            }

            return this.Qty.Min(function);
        }

        /// <summary>
        /// 指定時点以降で最も近い作業可能な時点を求める
        /// </summary>
        /// <param name="src">もとの時点</param>
        /// <returns>作業可能な時点。見つからない場合はnull</returns>
        internal int? Push(int? src)
        {
            if (src == null || src < 0 || src >= this.Length)
            {
                return null;
            }

            var changed = (int)src;
            while (this.Qty[changed] <= 0)
            {
                if (++changed >= this.Length)
                {
                    return null;
                }
            }

            return changed;
        }

        /// <summary>
        /// 指定時点以前で最も近い作業可能な時点を求める。
        /// 指定時点から後ろ向きに調査する。
        /// </summary>
        /// <param name="src">もとの時点</param>
        /// <returns>作業可能な時点。見つからない場合はnull</returns>
        internal int? Pull(int src)
        {
            if (src < 0 || src >= this.Length)
            {
                return null;
            }

            while (this.Qty[src] <= 0)
            {
                if (--src < 0)
                {
                    return null;
                }
            }

            return src;
        }
    }
}
