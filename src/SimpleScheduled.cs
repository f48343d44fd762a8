/*
 * Searches a range of time indices for a spot where a job's resource requirements fit, then
 * commits the job there, scheduling by start when forward and by finish when backward. Search
 * drives per-index probes. IsPlaceable stops at the first shortage and returns a skip hint in
 * Head, while IsPlaceableWithoutAbortion walks the whole window and keeps the cheapest overloaded
 * index in BestIndex and MinimumCost. Probes record resource use in the shared Consumptions list
 * and give it back through RestoreConsumptions, except IsPlaceableWithoutRestore, which keeps it.
 * SetOffsets must run before any probe or placement, because it fills MinOffset, MaxOffset,
 * Breakables and Unbreakables. Place commits through PlaceForward or PlaceBackward, and Unplace
 * returns the recorded use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.Kamui.Simple
{
	using Kamui;

	/// <summary>
	/// Subclasses supply Duration, direction, fixedness, overload policy and the split hooks; the
	/// search and placement logic here reads only those abstract members and the requirement list.
	/// </summary>
	public abstract class SimpleScheduled
	{
		/// <summary>
		/// When true, GetResourceCheckFunction tests with IsAdequate, which records consumptions;
		/// when false it only tests IsWorkable, so placement records nothing.
		/// </summary>
		internal virtual bool RecordConsumptions { get; set; }
		/// <summary>
		/// Smallest lead over all requirements; a negative value means some requirement starts
		/// before the job, and the loops running offset from -1 down to MinOffset check that
		/// leading part.
		/// </summary>
		protected int MinOffset;
		/// <summary>
		/// Furthest requirement end, as lead plus the requirement's own Dur, or the job Duration
		/// when Dur is null; the main loops check offsets up to this value.
		/// </summary>
		protected int MaxOffset;
		/// <summary>
		/// Requirements whose shortage can be bridged by growing breakOffset, which shifts the rest
		/// of the check, instead of rejecting the index.
		/// </summary>
		protected IEnumerable<SimpleRequirement> Breakables;
		protected IEnumerable<SimpleRequirement> Unbreakables;
		/// <summary>
		/// Set to the window edge in the search direction at the start of Search;
		/// IsPlaceableWithoutAbortion moves it to any overloaded index with a lower cost.
		/// </summary>
		protected int BestIndex;
		/// <summary>
		/// Reset to decimal.MaxValue per search, so the first overloaded probe always becomes the
		/// best so far.
		/// </summary>
		protected decimal MinimumCost;

		public int? ScheduledStart { get; protected set; }
		public int? ScheduledFinish { get; protected set; }
		public ICollection<SimpleRequirement> Requirements { get; protected set; }
		public ScheduleStatus Status { get; protected set; } = ScheduleStatus.UnexecuteSchedule;
		/// <summary>
		/// Replaced with a fresh list at the start of each probe, so it only holds what the current
		/// probe or placement consumed.
		/// </summary>
		protected ICollection<SimpleConsumption> Consumptions { get; set; }

		/// <summary>
		/// Number of time indices available; a break that pushes a check to this value or past it
		/// ends the search or placement at that index.
		/// </summary>
		protected int Length { get; }
		internal abstract int Duration { get; }
		internal abstract OverloadPlacement OverloadPlacement { get; }
		internal abstract Direction Direction { get; }
		internal abstract bool Fixed { get; }
		internal abstract AlternativePattern AlternativePattern { get; }
		internal abstract bool IsSplittable { get; }
		internal bool IsForward => Direction == Direction.Forward;
		/// <summary>
		/// Both success statuses count as placed, including placement with imperfect workability.
		/// </summary>
		internal bool IsPlaced => Status == ScheduleStatus.NormalExecuteSchedule || Status == ScheduleStatus.SchedulePossibledWorkabilityImperfect;
		internal IEnumerable<SimpleRequirement> Calendars => Breakables.Where(req => req.Resource.ResType == ResourceType.Calendar);

		protected abstract void PlaceWithTotalLoadResource(int at);
		protected abstract void InitializeSplitLimits();
		protected abstract bool CheckSplitBreak();
		protected abstract void SplitWork();

		/// <summary>
		/// Only the length is fixed at construction; requirements and status are set later by
		/// derived code.
		/// </summary>
		protected SimpleScheduled(int length) => Length = length;

		#region Search

		/// <summary>指定の始点・終点から前後一定幅で探索して配置可能な時間帯を探す</summary>
		/// <param name="start">始点</param>
		/// <param name="end">終点</param>
		/// <param name="limitType">オーバーロードの有無</param>
		/// <param name="isAlternative">代替パターンの制約付き検索か</param>
		/// <returns></returns>
		internal virtual SimplePlacement Search(int start, int end, LimitType limitType, bool isAlternative)
		{
			// A job that is not fixed, or any alternative search, with requirements is scanned
			// index by index; a fixed job or one with no requirements only needs the window to be
			// long enough.
			if ((!Fixed || isAlternative) && Requirements != null && Requirements.Any())
			{
				SetOffsets();
				// Start the best-cost candidate at the window edge so an overload fallback has a
				// position even if no probe is costed.
				BestIndex = IsForward ? start : end;
				MinimumCost = decimal.MaxValue;

				// With a limited search, lowest-cost overload and a job that cannot be split, the
				// abortion-free probe is used so each overloaded index gets a cost.
				if (limitType == LimitType.Limited && OverloadPlacement == OverloadPlacement.LowestCost && !IsSplittable)
				{
					if (IsForward)
					{
						// The UniqueWorker alternative pattern allows only the given start, so a single
						// probe decides without scanning.
						if (isAlternative && AlternativePattern == AlternativePattern.UniqueWorker)
							return IsPlaceableWithoutAbortion(start, end);

						// Tries every start whose work fits before end; for start 10, end 20 and
						// Duration 4 the indices are 10 through 16.
						for (var forward = start; forward <= end - Duration; forward++)
						{
							var placement = IsPlaceableWithoutAbortion(forward, end);

							if (placement != null && placement.Placed)
								return placement;
						}
					}
					else
					{
						if (isAlternative && AlternativePattern == AlternativePattern.UniqueWorker)
							return IsPlaceableWithoutAbortion(end, start);

						// Mirror of the forward scan; the probe index is the finish and start is
						// the limit the work must not pass.
						for (var backward = end; backward >= start + Duration; backward--)
						{
							var placement = IsPlaceableWithoutAbortion(backward, start);

							if (placement != null && placement.Placed)
								return placement;
						}
					}
				}
				else
				{
					if (IsForward)
					{
						if (isAlternative && AlternativePattern == AlternativePattern.UniqueWorker)
							return IsPlaceable(start, end);

						// Here a failed probe may carry a skip hint in Head, letting the loop jump
						// past indices that would fail for the same shortage.
						for (var forward = start; forward <= end - Duration; forward++)
						{
							var placement = IsPlaceable(forward, end);

							if (placement != null)
							{
								// Jumps to Head plus MinOffset, and the loop's increment moves one
								// further; with Head 15 and MinOffset -2 the next probe is 14,
								// unless forward is already past 13.
								if (placement.Placed)
									return placement;
								else if (forward < placement.Head + MinOffset)
									forward = placement.Head + MinOffset;
							}
						}
					}
					else
					{
						if (isAlternative && AlternativePattern == AlternativePattern.UniqueWorker)
							return IsPlaceable(end, start);

						for (var backward = end; backward >= start + Duration; backward--)
						{
							var work = IsPlaceable(backward, start);

							if (work != null)
							{
								// Backward skip: set to the hinted Head, and the loop's decrement
								// probes the index just below it.
								if (work.Placed)
									return work;
								else if (backward > work.Head)
									backward = work.Head;
							}
						}
					}
				}
			}
			else if ((Fixed && !isAlternative) || Requirements == null || !Requirements.Any())
			{
				// The window must hold the whole duration; with start 5, end 8 and Duration 4 it
				// returns null.
				if (start + Duration > end)
					return null;

				// No resource check is done, so the job sits flush against the edge in its search
				// direction.
				return new SimplePlacement(true, IsForward ? start : end, IsForward ? start + Duration : end - Duration, null);
			}

			// Reached when no scan returned a placement; a limited search falls back to an
			// overload slot instead of returning null.
			if (limitType == LimitType.Limited)
			{
				if (OverloadPlacement == OverloadPlacement.LowestCost && IsSplittable)
				{
					// Marks every non-calendar requirement as unbreakable, changing the
					// requirements themselves, and recomputes the offsets so they land in
					// Unbreakables before costing the whole window.
					Requirements.Where(req => !(req.Resource.ResType == ResourceType.Calendar)).ToList().ForEach(req => req.Breakability = Breakability.None);
					SetOffsets();

					if (IsForward)
					{
						// The returned placements are ignored; only the BestIndex and MinimumCost
						// updates matter here.
						for (var index = start; index <= end - Duration; index++)
							IsPlaceableWithoutAbortion(index, end);
					}
					else
					{
						for (var index = end; index >= start + Duration; index--)
							IsPlaceableWithoutAbortion(index, start);
					}
				}

				// EarliestStart overload takes the window edge in the search direction; lowest cost takes
				// BestIndex, which holds the window edge unless a cheaper overloaded probe
				// replaced it.
				var at = OverloadPlacement == OverloadPlacement.EarliestStart ? IsForward ? start : end : BestIndex;
				// The tail stays INVALID, as the finish is not yet known; an alternative search
				// never reports this overload slot as placed.
				return new SimplePlacement(!isAlternative, at);
			}

			// Any other limit type with no fit reports that nothing could be placed.
			return null;
		}

		/// <summary>要求ごとにオフセットの制限範囲を求める</summary>
		protected void SetOffsets()
		{
			// MinOffset and MaxOffset bound the offset loops; a requirement with a null Dur spans
			// the job Duration.
			MinOffset = Requirements.Min(req => req.Leadr);
			MaxOffset = Requirements.Max(req => req.Leadr + (req.Dur ?? Duration));
			// Calendars are always breakable; other requirements are breakable only when marked
			// Both and the job is not fixed.
			Breakables = Requirements.Where(req => (req.Breakability == Breakability.Both && !Fixed) || req.Resource.ResType == ResourceType.Calendar).ToList();
			// Unbreakables are whatever is not breakable, so each requirement is in exactly one of
			// the two lists.
			Unbreakables = Requirements.Except(Breakables).ToList();
		}

		protected virtual void ClearWorkArea() => Breakables = Unbreakables = null;

		/// <summary>資源制約に応じた配置可能かどうかを調べて消費した資源を開放する</summary>
		/// <param name="index">配置しようとしている時間インデックス</param>
		/// <param name="limit">終了制約時刻</param>
		/// <returns></returns>
		protected SimplePlacement IsPlaceable(int index, int limit)
		{
			// Probes, then returns everything it consumed, so the resource state is unchanged for
			// the next probe.
			var placement = IsPlaceableWithoutRestore(index, limit);
			RestoreConsumptions(false);

			return placement;
		}

		/// <summary>資源制約に応じた配置可能かどうかを調べる。消費された資源は保持する</summary>
		/// <param name="index">配置しようとしている時間インデックス</param>
		/// <param name="limit">終了制約時刻</param>
		/// <returns></returns>
		protected SimplePlacement IsPlaceableWithoutRestore(int index, int limit)
		{
			// With no requirements, every index fits exactly Duration long.
			if (Requirements == null || !Requirements.Any())
				return new SimplePlacement(true, index, IsForward ? index + Duration : index - Duration, null);
			else
				Consumptions = new List<SimpleConsumption>();

			var breakOffset = 0;
			// Resets split state before SplitWork and CheckSplitBreak are called during the main
			// loop.
			InitializeSplitLimits();

			if (IsForward)
			{
				//【要求】
				for (var offset = -1; offset >= MinOffset;)
				{
					// A per-offset list lets a failed breakable check give back just its own
					// partial consumptions without touching Consumptions.
					var consumption = new List<SimpleConsumption>();

					if (Breakables.Any(req => !req.IsAdequate(index, offset, breakOffset, Duration, consumption, null)))
					{
						consumption.ForEach(cns => cns.ReturnResource(false));
						// Each breakable shortage moves the leading part one index earlier; once
						// the position drops below zero the index cannot be used.
						if (--breakOffset + index + offset < 0)
							return null;
					}
					else
					{
						consumption.ForEach(cns => Consumptions.Add(cns));
						// An unbreakable requirement cannot be moved by a break, so one shortage
						// here rejects this start index outright with no skip hint (Head stays
						// INVALID).
						if (Unbreakables.Where(req => !req.IsAdequate(index, offset, breakOffset, Duration, Consumptions, null)).Any())
							return new SimplePlacement(false);
						// The offset advances only after every requirement fits, so a shortage
						// retries the same offset with a larger break.
						--offset;
					}
				}

				breakOffset = 0;
				// Main pass from the job start through the furthest requirement end, with
				// breakOffset reset because the leading and main parts break on their own.
				for (var offset = 0; offset < MaxOffset;)
				{
					var check = CheckBreakForward(index, offset, breakOffset);

					if (check == BreakType.Work)
					{
						var shortages = Unbreakables.Where(req => !req.IsAdequate(index, offset, breakOffset, Duration, Consumptions, null));

						// Only shortages with positive quantity reject the index, and the hint
						// skips ahead by CalculateSkippableUnits.
						if (shortages.Any(req => req.Qty > 0))
							return new SimplePlacement(false, index + CalculateSkippableUnits(offset, shortages));

						// A work unit fitted, so the split bookkeeping is updated before the next
						// offset.
						SplitWork();
						++offset;
					}
					else if (offset == 0 || (check == BreakType.ResourceBreak && CheckSplitBreak()))
						return null;
					else if (++breakOffset + index + offset >= Length || index + Duration + breakOffset > limit)
						return new SimplePlacement(false, Length);
				}

				// The finish includes every break inserted in the main pass; for index 10,
				// Duration 4 and two breaks it is 16.
				return new SimplePlacement(true, index, index + Duration + breakOffset, null);
			}
			else
			{
				//【要求】
				for (var offset = 1; offset <= MaxOffset - Duration;)
				{
					// Backward mode checks the part after the finish first; requirement positions
					// are expressed from index minus Duration, with offset plus Duration minus 1.
					var check = CheckBreakBackward(index, offset, breakOffset);

					if (check == BreakType.Work)
					{
						var shortages = Unbreakables.Where(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null));

						if (shortages.Any())
						{
							// The hint uses the earliest requirement end among the shortages,
							// which requires each of those to have a Dur.
							var nearestEnd = shortages.Min(req => req.Leadr + req.Dur.Value);
							return new SimplePlacement(false, index + offset + breakOffset + Duration - nearestEnd);
						}

						++offset;
					}
					else if (++breakOffset + index + offset >= Length)
						return new SimplePlacement(false, index + offset + breakOffset);
				}

				// The part from the finish back to the earliest lead is checked next, with its own
				// break count.
				breakOffset = 0;
				{
					for (var offset = 0; offset > MinOffset - Duration;)
					{
						var check = CheckBreakBackward(index, offset, breakOffset);

						if (check == BreakType.Work)
						{
							var shortages = Unbreakables.Where(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null));

							if (shortages.Any())
							{
								// A requirement without Dur ends with the job, so its end is the
								// job Duration.
								var nearestEnd = shortages.Min(req => req.Dur.HasValue ? req.Leadr + req.Dur.Value : Duration);
								return new SimplePlacement(false, index + offset + Duration - nearestEnd);
							}

							SplitWork();
							--offset;
						}
						else if (offset == 0 || (check == BreakType.ResourceBreak && CheckSplitBreak()))
							return new SimplePlacement(false, index + offset);
						else if (--breakOffset + index + offset < 0 || index - Duration + breakOffset < limit)
							return new SimplePlacement(false, index + offset);
					}

					// Backward breakOffset is negative, so the start is pulled earlier; for index
					// 20, Duration 4 and one break it is 15.
					return new SimplePlacement(true, index, index - Duration + breakOffset, null);
				}
			}
		}

		/// <summary>
		/// CalendarBreak is a closed calendar, ResourceBreak a shortage on a breakable resource,
		/// and Work means everything fitted at this offset.
		/// </summary>
		private enum BreakType { CalendarBreak, ResourceBreak, Work }

		/// <summary>順方向の資源を調べて消費状況に応じて休止幅を分割する</summary>
		/// <param name="index">作業実施位置</param>
		/// <param name="offset">作業実施位置から見た現在の位置</param>
		/// <param name="breakOffset">休止幅</param>
		/// <returns></returns>
		private BreakType CheckBreakForward(int index, int offset, int breakOffset)
		{
			// A closed calendar is checked first and consumes nothing, so no return is needed.
			if (Calendars.Any(req => !req.IsWorkable(index, offset, breakOffset, Duration, null)))
				return BreakType.CalendarBreak;

			var consumptions = new List<SimpleConsumption>();

			// Temporary list as in the leading loop: partial consumptions are returned on failure
			// and kept only when every breakable resource fits.
			if (Breakables.Where(req => !(req.Resource.ResType == ResourceType.Calendar)).Any(req => !req.IsAdequate(index, offset, breakOffset, Duration, consumptions, null)))
			{
				consumptions.ForEach(cns => cns.ReturnResource(false));
				return BreakType.ResourceBreak;
			}
			else
			{
				consumptions.ForEach(cns => Consumptions.Add(cns));
				return BreakType.Work;
			}
		}

		/// <summary>逆方向の資源を調べて消費状況に応じて休止幅を分割する</summary>
		/// <param name="index">作業実施位置</param>
		/// <param name="offset">作業実施位置から見た現在の位置</param>
		/// <param name="breakOffset">休止幅</param>
		/// <returns></returns>
		private BreakType CheckBreakBackward(int index, int offset, int breakOffset)
		{
			// An unbreakable calendar may not be bridged by a break, so its closed time counts as a
			// resource break and not a calendar break.
			if (Calendars.Where(req => req.Breakability == Breakability.None).Any(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null)))
				return BreakType.ResourceBreak;

			// Breakable calendars that are closed allow the caller to insert a break.
			if (Calendars.Any(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null)))
				return BreakType.CalendarBreak;

			var consumptions = new List<SimpleConsumption>();

			if (Breakables.Where(req => !(req.Resource.ResType == ResourceType.Calendar)).Any(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, consumptions, null)))
			{
				consumptions.ForEach(cns => cns.ReturnResource(false));
				return BreakType.ResourceBreak;
			}
			else
			{
				consumptions.ForEach(cns => Consumptions.Add(cns));
				return BreakType.Work;
			}
		}

		/// <summary>
		/// Adds up the quantity of the shortages spanning the failing offset, then walks back while
		/// that total holds, and adds the negative of the least lead; if offsets 4 and 3 still hold
		/// the total and 2 does not, with least lead -1 the skip is 3.
		/// </summary>
		private int CalculateSkippableUnits(int offset, IEnumerable<SimpleRequirement> requirements)
		{
			var shortQty = requirements.Where(req => req.IsInSpan(offset, Duration)).Sum(req => req.Qty);
			var minus = 0;

			while (true)
			{
				var checkOffset = offset - minus - 1;
				if (requirements.Where(req => req.IsInSpan(checkOffset, Duration)).Sum(req => req.Qty) < shortQty)
					break;
				minus++;
			}

			return minus - requirements.Min(req => req.Leadr);
		}

		/// <summary>資源制約に応じて配置可能かどうかを調べる</summary>
		/// <param name="index">配置しようとしている時間インデックス</param>
		/// <param name="limit">終了制約時刻</param>
		/// <returns></returns>
		private SimplePlacement IsPlaceableWithoutAbortion(int index, int limit)
		{
			if (Requirements == null || !Requirements.Any())
				return new SimplePlacement(true, index, IsForward ? index + Duration : index - Duration, null);
			else
				Consumptions = new List<SimpleConsumption>();

			// An unbreakable shortage clears this flag but the walk goes on, so the full overload
			// is recorded for costing.
			var placeable = true;
			var breakOffset = 0;

			if (IsForward)
			{
				//【要求】
				for (var offset = -1; offset >= MinOffset;)
				{
					// Checks record straight into Consumptions with no temporary list; everything
					// is returned by RestoreConsumptions before this method exits.
					if (Breakables.Any(req => !req.IsAdequate(index, offset, breakOffset, Duration, Consumptions, null)))
					{
						if (--breakOffset + index + offset < 0)
						{
							RestoreConsumptions(false);
							return null;
						}
					}
					else
					{
						if (Unbreakables.Select(req => !req.IsAdequate(index, offset, breakOffset, Duration, Consumptions, null)).ToList().Any(x => x))
							placeable = false;
						--offset;
					}
				}

				breakOffset = 0;
				for (var offset = 0; offset < MaxOffset;)
				{
					if (Breakables.Any(req => !req.IsAdequate(index, offset, breakOffset, Duration, Consumptions, null)))
					{
						// A breakable shortage at the very first work unit cannot be bridged, so
						// the index is rejected.
						if (offset == 0)
						{
							RestoreConsumptions(false);
							return null;
						}
						else if (++breakOffset + index + offset >= Length || index + Duration + breakOffset > limit)
						{
							RestoreConsumptions(false);
							return null;
						}
					}
					else
					{
						if (Unbreakables.Select(req => !req.IsAdequate(index, offset, breakOffset, Duration, Consumptions, null)).ToList().Any(x => x))
							placeable = false;
						++offset;
					}
				}
			}
			else
			{
				for (var offset = 1; offset <= MaxOffset - Duration;)
				{
					if (Breakables.Any(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null)))
					{
						if (++breakOffset + index + offset >= Length)
						{
							RestoreConsumptions(false);
							return null;
						}
					}
					else
					{
						if (Unbreakables.Select(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null)).ToList().Any(x => x))
							placeable = false;
						++offset;
					}
				}

				breakOffset = 0;
				for (var offset = 0; offset > MinOffset - Duration;)
				{
					if (Breakables.Any(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null)))
					{
						if (offset == 0)
						{
							RestoreConsumptions(false);
							return null;
						}
						else if (--breakOffset + index + offset < 0 || index - Duration + breakOffset < limit)
						{
							RestoreConsumptions(false);
							return null;
						}
					}
					else
					{
						if (Unbreakables.Select(req => !req.IsAdequate(index - Duration, offset + Duration - 1, breakOffset, Duration, Consumptions, null)).ToList().Any(x => x))
							placeable = false;
						--offset;
					}
				}
			}

			// Only overloaded placements are costed; a clean placement is returned as placed and
			// ends the scan.
			if (!placeable)
			{
				var cost = CalculateCost();
				if (cost < MinimumCost)
				{
					BestIndex = index;
					MinimumCost = cost;
				}
			}

			RestoreConsumptions(false);
			// Consumptions are returned before the result is built, so the probe leaves resources
			// as it found them.
			return new SimplePlacement(placeable, index, IsForward ? index + Duration + breakOffset : index - Duration + breakOffset, null);
		}

		/// <summary>
		/// Groups consumptions by resource and by time index, so each index of a resource is
		/// charged once however many consumptions touched it.
		/// </summary>
		private decimal CalculateCost()
		{
			var penalties = 0m;

			foreach (var group in Consumptions.ToLookup(consumption => consumption.Resource))
				foreach (var indexCost in group.ToLookup(consumption => consumption.Index))
				{
					// A negative remaining quantity is overload; a remaining -3 with resource cost
					// 2.5 adds a penalty of 7.5.
					var quantity = -group.Key.Workability.GetQty(indexCost.Key);
					if (quantity > 0)
						penalties += quantity * group.Key.Cost;
				}

			return penalties;
		}

		/// <summary>要求配置判定内容を元に戻す</summary>
		protected void RestoreConsumptions(bool totalLoadResourceReturn)
		{
			if (Consumptions != null)
			{
				foreach (var consumption in Consumptions)
					consumption.ReturnResource(totalLoadResourceReturn);
				// Cleared after returning, so a second call does nothing.
				Consumptions.Clear();
			}
		}
		#endregion

		#region Place

		/// <summary>指定の位置に配置する</summary>
		/// <param name="placement">配置情報</param>
		protected virtual void Place(SimplePlacement placement)
		{
			// Only the head of the placement is used; the rest is recomputed by the overloaded
			// Place.
			if (!Place(placement.Head))
				PlaceFail();
		}

		protected void PlaceFail()
		{
			// A failed placement leaves no start or finish behind.
			ScheduledStart = ScheduledFinish = null;
			Status = ScheduleStatus.Unplaceable;
		}

		/// <summary>指定の位置に配置する</summary>
		/// <param name="at">配置開始位置</param>
		/// <returns></returns>
		internal virtual bool Place(int at)
		{
			if (Requirements == null || !Requirements.Any())
				return PlaceWithoutRequirements(at, Duration);

			// Offsets are recomputed because Place can run without a preceding Search.
			SetOffsets();

			if (IsForward)
			{
				if (!PlaceForward(at, Duration))
					return false;
			}
			else if (!PlaceBackward(at, Duration))
				return false;

			// Total-load handling runs only after the forward or backward placement has succeeded.
			if (Requirements.Any(req => req.Resource.TotalLoadResource != null))
				PlaceWithTotalLoadResource(at);

			return true;
		}

		/// <summary>指定の位置から順方向に配置する</summary>
		/// <param name="at">配置位置</param>
		/// <param name="duIndex">作業時間</param>
		/// <returns></returns>
		internal virtual bool PlaceForward(int at, int duIndex)
		{
			var breakOffset = 0;
			var tardy = false;
			// A default start; a break before the first work unit moves it later.
			ScheduledStart = at;

			for (var offset = -1; offset >= MinOffset;)
			{
				// The check function returns true for a shortage, so Any means some breakable
				// requirement does not fit.
				if (Breakables.Any(GetResourceCheckFunction(at, offset, breakOffset, Duration, Consumptions, this)))
				{
					if (--breakOffset + at + offset < 0)
						return false;
				}
				else
				{
					// Shortages on any requirement once the window settles do not stop placement;
					// they only mark the job's workability imperfect.
					tardy |= Requirements.Count(GetResourceCheckFunction(at, offset, breakOffset, Duration, Consumptions, this)) > 0;
					// Shortages on any requirement, unbreakable ones included, only set tardy and
					// never stop placement.
					--offset;
				}
			}

			breakOffset = 0;
			for (var offset = 0; offset < MaxOffset;)
			{
				if (Breakables.Any(GetResourceCheckFunction(at, offset, breakOffset, Duration, Consumptions, this)))
				{
					if (++breakOffset + at + offset >= Length)
						return false;
				}
				else
				{
					if (offset == 0)
						ScheduledStart = at + breakOffset;

					tardy |= Requirements.Count(GetResourceCheckFunction(at, offset, breakOffset, Duration, Consumptions, this)) > 0;

					if (offset == duIndex)
						ScheduledFinish = at + offset + breakOffset;

					++offset;
				}
			}

			// When no requirement extends past the work the loop never reaches duIndex, so the
			// finish is derived: at 10, duIndex 4 and one break give 15.
			if (duIndex >= MaxOffset)
				ScheduledFinish = at + duIndex + breakOffset;

			// Tardy placement still succeeds, but with imperfect workability.
			Status = tardy ? ScheduleStatus.SchedulePossibledWorkabilityImperfect : ScheduleStatus.NormalExecuteSchedule;
			return true;
		}

		/// <summary>指定の位置から逆方向に配置する</summary>
		/// <param name="at">配置終了位置</param>
		/// <param name="duIndex">作業時間</param>
		/// <returns></returns>
		protected virtual bool PlaceBackward(int at, int duIndex)
		{
			var breakOffset = 0;
			var tardy = false;
			// A default finish; a break found at offset -1 moves it.
			ScheduledFinish = at;

			// First checks requirements that run past the finish, bridging breaks by pushing
			// later.
			for (var offset = 1; offset <= MaxOffset - duIndex;)
			{
				if (Breakables.Any(GetResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, Duration, Consumptions, this)))
				{
					if (++breakOffset + at + offset >= Length)
						return false;
				}
				else
				{
					tardy |= Requirements.Count(GetResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, Duration, Consumptions, this)) > 0;
					++offset;
				}
			}

			breakOffset = 0;
			for (var offset = 0; offset >= MinOffset - duIndex;)
			{
				if (Breakables.Any(GetResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, Duration, Consumptions, this)))
				{
					if (--breakOffset + at + offset < 0)
						return false;
				}
				else
				{
					// Offset -1 is the last work unit, so the finish follows any breaks met there.
					if (offset == -1)
						ScheduledFinish = at + breakOffset;

					tardy |= Requirements.Count(GetResourceCheckFunction(at - duIndex, offset + duIndex, breakOffset, Duration, Consumptions, this)) > 0;

					// Offset minus duIndex is the first work unit, which fixes the start.
					if (offset == -duIndex)
						ScheduledStart = at - duIndex + breakOffset;

					--offset;
				}
			}

			// When every requirement starts after the job, the loop never reaches minus duIndex,
			// so the start is derived from the accumulated breaks.
			if (MinOffset > 0)
				ScheduledStart = at - duIndex + breakOffset;

			Status = tardy ? ScheduleStatus.SchedulePossibledWorkabilityImperfect : ScheduleStatus.NormalExecuteSchedule;
			return true;
		}

		/// <summary>要求制約の無い作業工程を配置する</summary>
		private bool PlaceWithoutRequirements(int at, int duIndex)
		{
			// Places without resource checks, anchored at the start when forward and at the finish
			// when backward.
			if (IsForward)
			{
				ScheduledStart = at;
				if ((ScheduledFinish = at + duIndex) == null)
				{
					PlaceFail();
					return false;
				}
			}
			else
			{
				ScheduledFinish = at;
				if ((ScheduledStart = at - duIndex) == null)
				{
					PlaceFail();
					return false;
				}
			}

			Status = ScheduleStatus.NormalExecuteSchedule;
			return true;
		}

		/// <summary>配置状況次第で資源テストを分岐させる</summary>
		/// <param name="startIndex">配置開始位置</param>
		/// <param name="workOffset">配置開始位置からの距離（進行方向に準ずる）</param>
		/// <param name="breakOffset">配置開始位置からの距離（資源需要ごとの配置位置変更の累計）</param>
		/// <param name="du">作業時間</param>
		/// <param name="consumptions">消費状況</param>
		/// <param name="activity">作業情報</param>
		/// <returns></returns>
		internal Func<SimpleRequirement, bool> GetResourceCheckFunction(int startIndex, int workOffset, int breakOffset, int du, ICollection<SimpleConsumption> consumptions, SimpleScheduled activity)
		{
			// With recording on, a shortage check also books consumption into the given
			// collection; with it off only workability is tested.
			if (RecordConsumptions)
				return requirement => !requirement.IsAdequate(startIndex, workOffset, breakOffset, du, consumptions, activity);
			else
				return requirement => !requirement.IsWorkable(startIndex, workOffset, breakOffset, du, activity);
		}

		#endregion

		/// <summary>配置済みの作業工程を未配置に戻す</summary>
		internal void Unplace()
		{
			// Runs for any status other than unexecuted, including Unplaceable, and passes true
			// for totalLoadResourceReturn where the probes pass false.
			if (Status != ScheduleStatus.UnexecuteSchedule)
			{
				RestoreConsumptions(true);
				Status = ScheduleStatus.UnexecuteSchedule;
			}
		}
	}
}
