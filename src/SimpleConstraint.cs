using System.Collections.Generic;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// マスタ上の制約管理を扱うクラスです。
    /// </summary>
    public class SimpleConstraint
    {
        /// <summary>
        /// 先行工程を取得します。
        /// </summary>
        internal SimpleActivity PrecedingActivity { get; }

        /// <summary>
        /// 後続工程を取得します。
        /// </summary>
        internal SimpleActivity SucceedingActivity { get; }

        /// <summary>
        /// 制約種別を取得または設定します。
        /// </summary>
        internal ConstraintType ConstraintType { get; set; }

        /// <summary>
        /// 工程作業時間を取得または設定します。
        /// </summary>
        internal int Duration { get; set; }

        /// <summary>
        /// 制約最大時間を取得しくは設定します。
        /// </summary>
        internal int? MaxDuration { get; set; }

        /// <summary>
        /// 資源消費のリストを取得または設定します。
        /// </summary>
        internal ICollection<SimpleRequirement> Requirements { get; set; }

        /// <summary>
        /// SimpleConstraintクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="predecessor">先行工程を指定します。</param>
        /// <param name="successor">後続工程を指定します。</param>
        internal SimpleConstraint(SimpleActivity predecessor, SimpleActivity successor)
        {
            PrecedingActivity = predecessor;
            SucceedingActivity = successor;
        }

        /// <summary>
        /// 制約を文字列で表現します。
        /// </summary>
        /// <returns>文字列表現です。</returns>
        public override string ToString()
        {
            // The string has the form predecessor-successor, which relies on each activity's own
            // ToString.
            return PrecedingActivity.ToString() + "-" + SucceedingActivity.ToString();
        }
    }
}
