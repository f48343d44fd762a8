namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// スケジュール計算中の資源消費情報です。
    /// </summary>
    public class SimpleConsumption
    {
        /// <summary>
        /// 資源を取得します。
        /// </summary>
        internal SimpleResource Resource { get; }

        /// <summary>
        /// 開始時間を取得します。
        /// </summary>
        internal int Index { get; }

        /// <summary>
        /// ブレイク中断時間を取得します。
        /// </summary>
        internal int BreakOffset { get; }

        /// <summary>
        /// 消費量を取得します。
        /// </summary>
        internal int Quantity { get; }

        /// <summary>
        /// SimpleConsumptionクラスのインスタンスを初期化します。
        /// </summary>
        internal SimpleConsumption(SimpleResource resource, int index, int breakOffset, int quantity)
        {
            Resource = resource;
            Index = index;
            BreakOffset = breakOffset;
            Quantity = quantity;
        }

        /// <summary>
        /// 負荷を戻します。
        /// </summary>
        /// <param name="totalLoadResourceReturn">トータル負荷対象リソースも戻すかを指定します。</param>
        internal void ReturnResource(bool totalLoadResourceReturn)
        {
            // Calendar resources only mark working days and hold no quantity, so there is nothing
            // to give back.
            if (Resource.ResType == ResourceType.Calendar)
            {
                return;
            }

            // The consumed quantity is added back at the start index.
            Resource.Workability.AddQty(Index, Quantity);

            if (Resource.ResType == ResourceType.Consumable)
            {
                // Consumable consumption holds from its start to the end of the horizon, so the
                // quantity is returned on every later day as well.
                for (var offset = Index + 1; offset < Resource.Workability.Length; offset++)
                {
                    Resource.Workability.AddQty(offset, Quantity);
                }
            }

            if (totalLoadResourceReturn && Resource.TotalLoadResource != null)
            {
                // The total-load resource is released too, with false passed so the release stops
                // after one level.
                new SimpleConsumption(Resource.TotalLoadResource, Index, BreakOffset, Quantity).ReturnResource(false);
            }
        }

        /// <summary>
        /// 負荷を文字列で表現します。
        /// </summary>
        /// <returns>文字列表現です。</returns>
        public override string ToString()
        {
            return Resource.ToString() + "(" + Quantity.ToString() + ")";
        }
    }
}
