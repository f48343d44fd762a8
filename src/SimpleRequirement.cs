/*
 * Describes one demand an activity places on a resource and tests it against the resource's
 * Workability timeline of available quantities per slot. For calendar resources, SearchCalendar
 * finds the nearest position where every slot of the lead-offset duration window is positive,
 * scanning forward from a pushed start or backward from the activity's end. IsWorkable checks or
 * consumes a single slot at an activity offset. IsAdequate wraps IsWorkable to record the amount
 * consumed, and WorkContentsCheck draws a remaining quantity down slot by slot within the minimum
 * and maximum limits. A null Dur means the activity's own duration is used.
 */
using System;
using System.Collections.Generic;

namespace ZalriTra.Kamui.Simple
{
    /// <summary>
    /// 羅列用簡易実装必要資源
    /// </summary>
    public class SimpleRequirement
    {
        /// <summary>
        /// 必要資源
        /// </summary>
        internal SimpleResource Resource { get; set; }
        /// <summary>
        /// プロフィール
        /// </summary>
        internal RequirementProfile ProType { get; set; }
        /// <summary>
        /// 分割
        /// </summary>
        internal Breakability Breakability { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        internal int Qty { get; set; }
        /// <summary>
        /// 調整
        /// </summary>
        internal int Leadr { get; set; }
        /// <summary>
        /// 期間（<see langword="null"/> で計画作業期間とする）
        /// </summary>
        internal int? Dur { get; set; }
        /// <summary>
        /// 代替グループ
        /// </summary>
        internal SimpleAlternativeGroup AlternativeGroup { get; set; }
        /// <summary>
        /// 最大投入
        /// </summary>
        internal int MaximumQuantity { get; set; }
        /// <summary>
        /// 最小投入
        /// </summary>
        internal int MinimumQuantity { get; set; }
        /// <summary>
        /// プロフィール上限
        /// </summary>
        internal ProfileLimit ProfileLimit { get; set; }
        /// <summary>
        /// オリジナル要件
        /// </summary>
        internal SimpleRequirement OriginalRequirement { get; }


        /// <summary>
        /// Copies origin and then replaces a null duration with defaultDuration, so the copy always
        /// has a value; for example, origin Dur null with defaultDuration 8 gives Dur 8.
        /// </summary>
        internal SimpleRequirement(SimpleRequirement origin, int defaultDuration) : this(origin)
        {
            Dur = origin.Dur ?? defaultDuration;
        }

        /// <summary>
        /// Takes only resource, profile, breakability, quantity, lead and duration from origin and
        /// records origin as OriginalRequirement; the alternative group, quantity limits and
        /// profile limit are not taken from it.
        /// </summary>
        internal SimpleRequirement(SimpleRequirement origin)
        {
            Resource = origin.Resource;
            ProType = origin.ProType;
            Breakability = origin.Breakability;
            Qty = origin.Qty;
            Leadr = origin.Leadr;
            Dur = origin.Dur;
            OriginalRequirement = origin;
        }

        /// <summary>
        /// MaximumQuantity defaults to int.MaxValue, so without an explicit cap WorkContentsCheck's
        /// take is bounded only by stock and by the remaining quantity.
        /// </summary>
        internal SimpleRequirement(
            SimpleResource resource,
            RequirementProfile proType,
            Breakability breakability,
            int qty,
            int leadr,
            int? dur = default,
            SimpleAlternativeGroup alternateGroup = default,
            int maximumQuantity = int.MaxValue,
            int minimumQuantity = default,
            ProfileLimit profileLimit = default,
            SimpleRequirement origin = null)
        {
            this.Resource = resource;
            this.ProType = proType;
            this.Breakability = breakability;
            this.Qty = qty;
            this.Leadr = leadr;
            this.Dur = dur;
            this.AlternativeGroup = alternateGroup;
            this.MaximumQuantity = maximumQuantity;
            this.MinimumQuantity = minimumQuantity;
            this.ProfileLimit = profileLimit;
            OriginalRequirement = origin;
        }

        internal SimpleRequirement(
            SimpleResource resource,
            RequirementProfile proType,
            Breakability breakability,
            int qty,
            int leadr,
            int? dur,
            SimpleRequirement origin)
        {
            Resource = resource;
            ProType = proType;
            Breakability = breakability;
            Qty = qty;
            Leadr = leadr;
            Dur = dur;
            OriginalRequirement = origin;
        }

        /// <summary>
        /// 資源カレンダー上で条件に適合する時刻を検索し返す
        /// </summary>
        /// <param name="start"></param>
        /// <param name="activityDuration"></param>
        /// <param name="direction"></param>
        /// <returns><paramref name="start"/> が開始なら戻り値の開始となる。</returns>
        public int? SearchCalendar(int start, int activityDuration, Direction direction)
        {
            // Leadr is the offset from the activity head to where use begins; the used span is
            // Dur, or the activity duration when Dur is null.
            var leadrIndex = Leadr;
            var durIndex = Dur ?? activityDuration;
            if (Resource.ResType == ResourceType.Calendar)
            {
                if (direction == Direction.Forward)
                {
                    return SearchCalendarForward(start, leadrIndex, durIndex);
                }
                else
                {
                    // The backward search starts from an end position and needs the activity
                    // duration to convert between end and head.
                    return SearchCalendarBackward(start, leadrIndex, durIndex, activityDuration);
                }
            }
            else if (Resource.ResType == ResourceType.Normal)
            {
                // 理論工数資源の検索は未対応
                throw new NotImplementedException();
            }

            // Resource types other than Calendar and Normal place no calendar limit, so
            // null is returned.
            return null;
        }

        /// <summary>
        /// 先または現在調整値から現在期間分の資源可能数が正数の連続位置を求める
        /// </summary>
        /// <param name="start"></param>
        /// <param name="leadrIndex"></param>
        /// <param name="durIndex"></param>
        /// <returns></returns>
        private int? SearchCalendarForward(int start, int leadrIndex, int durIndex)
        {
            // Push gives the first candidate head from start; a null result is returned unchanged
            // as not found.
            var head = Resource.Workability.Push(start);

            // A breakable requirement needs no contiguous window, so the pushed head is returned
            // without scanning.
            if (Breakability == Breakability.Both || head == default)
            {
                // 分割可能なら調整なし、検索不可能時も返却
                return head;
            }
            else
            {
                // 以降検索
                for (var newHead = head.Value; ; ++newHead)
                {
                    // The whole lead plus duration window must fit inside the calendar; e.g.
                    // Length 100, lead 2, dur 5 allows heads up to 93.
                    if (newHead > Resource.Workability.Length - leadrIndex - durIndex)
                    {
                        // 調整を含めて資源の終端を超えたら見付からない
                        break;
                    }

                    // 開始位置確定
                    var bodyStartIndex = newHead + leadrIndex;
                    // Scans the body window from bodyStartIndex up to bodyStartIndex + durIndex;
                    // for example, head 10, lead 2 and dur 3 check slots 12, 13 and 14. A zero or
                    // negative slot rejects this head, and the outer loop tries the next one.
                    for (var index = bodyStartIndex; ; ++index)
                    {
                        if (index >= bodyStartIndex + durIndex)
                        {
                            // 期間が終わっても切れなかった = 期間が可能位置
                            return newHead;
                        }
                        else if (Resource.Workability.GetQty(index) <= 0)
                        {
                            // 期間内に可能数 0 が見付かったら不可
                            break;
                        }
                    }
                }
            }

            // 終端超え、または期間が見付からない = 可能位置が見付からない
            return default;
        }

        /// <summary>
        /// 後または現在調整値から現在期間分の資源可能数が正数の連続位置を求める。
        /// </summary>
        /// <returns>見付かった活動の終了位置。</returns>
        private int? SearchCalendarBackward(int start, int leadrIndex, int durIndex, int activityDuration)
        {
            // A breakable requirement returns start unchanged, because start is already the end
            // position this method returns.
            if (Breakability == Breakability.Both)
            {
                // 分割可能なら調整なし
                return start;
            }
            else
            {
                // 以降検索

                // 現在時刻から活動期間を差し引いた開始位置から、
                // 資源調整値込みの位置で期間を走査する。
                var startHead = start - activityDuration;
                // Moves the candidate head one slot earlier on each pass. For example, start 20,
                // activity duration 5, lead 1 and dur 3 first test head 15 (slots 16 to 18) and,
                // on success, return 20.
                for (var newHead = startHead; ; --newHead)
                {
                    // 開始位置確定
                    var bodyStartIndex = newHead + leadrIndex;
                    // A body starting before slot 0 cannot exist, and since every later head is
                    // earlier still, the search stops here.
                    if (bodyStartIndex < 0)
                    {
                        // 終端を超えた場合、見付からない
                        break;
                    }

                    for (var index = bodyStartIndex; ; ++index)
                    {
                        if (index >= bodyStartIndex + durIndex)
                        {
                            // 期間が終わっても切れなかった = 期間が可能位置
                            return newHead + activityDuration;
                        }
                        else if (Resource.Workability.GetQty(index) <= 0)
                        {
                            // 期間内に可能数 0 が見付かったら不可
                            break;
                        }
                    }
                }
            }

            // 終端を超えた、または期間が見付からない = 可能位置が見付からない
            return default;
        }

        /// <summary>
        /// 指定位置で時間積要件に合うか判定する
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="workOffset"></param>
        /// <param name="breakOffset"></param>
        /// <param name="du"></param>
        /// <param name="activity"></param>
        /// <returns></returns>
        internal bool IsWorkable(int startIndex, int workOffset, int breakOffset, int du, SimpleScheduled activity = null)
        {
            // Offsets before Leadr fall in the lead period, where nothing is used, so they pass
            // without any check.
            if (Leadr > workOffset)
            {
                // 対象オフセットが調整中なら投入しない
                return true;
            }
            // Offsets past the used span also pass. With Dur set, the last used offset is Leadr +
            // Dur - 1 (lead 2 and Dur 3 cover offsets 2 to 4); with Dur null it is du - 1, counted
            // from offset 0.
            if ((Dur!.HasValue) ? Leadr + Dur.Value - 1 < workOffset : du - 1 < workOffset)
            {
                // 対象オフセットが期間を過ぎていたら投入しない
                return true;
            }
            // The break offset shifts the slot index but does not change which offsets count as
            // used.
            var bodyStartIndex = startIndex + workOffset + breakOffset;

            if (bodyStartIndex < 0 || bodyStartIndex >= Resource.Workability.Length)
            {
                return false;
            }

            // Calendar resources are only checked here, never consumed.
            if (Resource.ResType == ResourceType.Calendar)
            {
                // タイム資源
                return Resource.Workability.GetQty(bodyStartIndex) > 0;
            }

            // 理論工数
            var unitQuantity = ProType == RequirementProfile.Line ? Qty : (Qty / (Dur ?? du));
            // unitQuantity is Qty per slot for the Line profile; other profiles spread Qty over
            // the span, so Qty 12 over a duration of 4 takes 3 per slot, and integer division
            // drops any remainder. The amount is subtracted with the activity attached when one is
            // given.
            if (activity == null)
            {
                Resource.Workability.AddQty(bodyStartIndex, -unitQuantity);
            }
            else
            {
                Resource.Workability.AddQty(bodyStartIndex, -unitQuantity, activity);
            }
            // Only consumables also affect later slots; every other non-calendar type is judged on
            // this slot alone.
            if (Resource.ResType == ResourceType.Consumable)
            {
                // タイムレス
                var result = Resource.Workability.GetQty(bodyStartIndex) >= 0;
                // Consumable consumption is permanent, so the same amount is taken from every later
                // slot, and any slot dropping below zero fails.
                for (var index = bodyStartIndex + 1; index < Resource.Workability.Length; ++index)
                {
                    if (activity == null)
                    {
                        Resource.Workability.AddQty(index, -unitQuantity);
                    }
                    else
                    {
                        Resource.Workability.AddQty(index, -unitQuantity, activity);
                    }
                    // Subtraction continues through all later slots even after one fails, so the
                    // full deduction is applied whatever the result.
                    result = result && !(Resource.Workability.GetQty(index) < 0);
                }

                return result;
            }
            else
            {
                // 理論工数
                return Resource.Workability.GetQty(bodyStartIndex) >= 0;
            }
        }

        internal bool IsAdequate(int startIndex, int workOffset, int breakOffset, int du, ICollection<SimpleConsumption> consumptions, SimpleScheduled consumer)
        {
            var bodyStartIndex = startIndex + workOffset + breakOffset;
            if (bodyStartIndex < 0 || bodyStartIndex >= Resource.Workability.Length)
            {
                return false;
            }
            // before and after bracket IsWorkable's deduction at this one slot only; deductions
            // that consumables make on later slots are not added to consumptions.
            var before = Resource.Workability.GetQty(bodyStartIndex);

            var result = IsWorkable(startIndex, workOffset, breakOffset, du, consumer);

            var after = Resource.Workability.GetQty(bodyStartIndex);

            // IsWorkable で消費された量を記録する
            if (consumptions != null && before != after)
            {
                // before - after is the amount taken; for example, 10 before and 7 after records
                // 3.
                consumptions.Add(new SimpleConsumption(Resource, bodyStartIndex, breakOffset, before - after));
            }
            return result;
        }

        /// <summary>
        /// 指定した活動調整値が資源調整値から作業期間までの間か判定する
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="defaultDuration"></param>
        /// <returns></returns>
        internal bool IsInSpan(int offset, int defaultDuration)
        {
            // Both ends are inclusive: lead 2 with duration 3 accepts offsets 2 through 5.
            return Leadr <= offset
                && (Leadr + (Dur ?? defaultDuration)) >= offset;
        }

        /// <summary>
        /// 日を加算
        /// </summary>
        /// <param name="start"></param>
        /// <param name="duration"></param>
        /// <param name="activityDuration"></param>
        /// <returns></returns>
        internal int? AddDate(int start, int duration, int activityDuration)
        {
            // The sign of du chooses the direction; the second branch mirrors the first for
            // negative spans.
            var du = Dur ?? activityDuration;
            if (du >= 0)
            {
                // When the requested duration ends inside the lead period, the lead is plain time
                // and is added directly.
                if (Leadr >= duration)
                {
                    return start + duration;
                }

                // 調整分を加える
                var bodyStart = start + Leadr;

                // Example: start 10, lead 2, du 5, duration 4 starts the body at 12 and advances 2
                // units on the resource calendar. With duration 9, the resource advances the full
                // 5 and the remaining 2 beyond the span are added as plain time.
                if (Leadr + du >= duration)
                {
                    return Resource.AddDate(bodyStart, duration - Leadr);
                }
                else
                {
                    return Resource.AddDate(bodyStart, du) + (duration - Leadr) - du;
                }
            }
            else
            {
                // In the mirrored case the comparisons are reversed, because du is negative here.
                if (Leadr <= duration)
                {
                    return start + duration;
                }

                // 調整分を引く
                var bodyStart = start - Leadr;

                if (Leadr + du <= duration)
                {
                    return Resource.AddDate(bodyStart, duration - Leadr);
                }
                else
                {
                    return Resource.AddDate(bodyStart, du) + (duration - Leadr) - du;
                }
            }
        }

        internal int GetResourceDuration(int activityScheduledDuration, decimal durationRatio)
        {
            if (Dur.HasValue)
            {
                // Scales the fixed duration and rounds up, so Dur 5 at ratio 0.5 gives 3; without
                // Dur, the scheduled duration is returned unscaled.
                return (int)Math.Ceiling(Dur.Value * durationRatio);
            }
            else
            {
                return activityScheduledDuration;
            }
        }

        internal bool WorkContentsCheck(int startIndex, int workOffset, int breakOffset, int du, ref int remainQty, ICollection<SimpleConsumption> consumptions)
        {
            // remainQty is shared across calls through ref; once it reaches zero, later slots pass
            // without touching stock.
            if (remainQty <= 0)
            {
                // 残なかったら抜ける
                return true;
            }

            var bodyStartIndex = startIndex + workOffset + breakOffset;

            if (bodyStartIndex < 0 || bodyStartIndex >= Resource.Workability.Length)
            {
                // 資源の範囲外
                return false;
            }

            int stockQty = Resource.Workability.GetQty(bodyStartIndex);

            // An empty slot fails outright only at offset 0; later slots with zero stock can still
            // pass, taking nothing, when MinimumQuantity is 0 or less.
            if (stockQty <= 0 && workOffset == 0)
            {
                return false;
            }

            if (stockQty < MinimumQuantity)
            {
                return false;
            }

            // Takes the smallest of stock, cap and remainder; for example, stock 8, maximum 5 and
            // remaining 7 take 5 and leave 2 for later slots.
            int takenQty = Math.Min(Math.Min(stockQty, MaximumQuantity), remainQty);
            Resource.Workability.AddQty(bodyStartIndex, -takenQty, null);
            remainQty -= takenQty;

            // A zero take is not recorded.
            if (consumptions != null && takenQty != 0) { consumptions.Add(new SimpleConsumption(Resource, bodyStartIndex, breakOffset, takenQty)); }

            return true;
        }

        public override string ToString()
        {
            return $"{Resource}:{Qty}";
        }
    }
}
