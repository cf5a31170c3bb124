/*
 * Manages general ledger accounting periods through an EF Core context: create, read, edit,
 * delete, and roll a whole fiscal year forward. Adding and saving run the same checks: no date
 * overlap with another period, non-blank year and period labels, an end date not before the start
 * date, and a unique year and period pair. Either call returns null when a check fails, or the
 * period's key once saved. Delete and year roll report their outcome as the strings "OK",
 * "NOTFOUND" or "ERROR".
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Accounting.Data;
using Talrenia.Common;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Helpers.GL;

public abstract class BaseGLPeriodLogic<TKey> where TKey : struct, IEquatable<TKey>
{
	private readonly IAccountingDbContext<TKey> db;
	public readonly BaseAccountingLogic<TKey> BaseAccountingLogic;


	public BaseGLPeriodLogic(IAccountingDbContext<TKey> db, BaseAccountingLogic<TKey> baseAccountingLogic)
	{
		this.db = db;
		BaseAccountingLogic = baseAccountingLogic;
	}

	/// <summary>
	/// Only builds a default instance in memory; nothing is added to the context or saved.
	/// </summary>
	public virtual GLPeriod NewGLPeriod<GLPeriod>() where GLPeriod : class, IGLPeriod<TKey>, new()
	{
		var result = new GLPeriod();

		return result;
	}


	public virtual async Task<TKey?> AddGLPeriod(IGLPeriod<TKey> vm)
	{
		if (StartOverlapsOtherPeriod(vm)) return null;
		if (EndOverlapsOtherPeriod(vm)) return null;

		if (string.IsNullOrWhiteSpace(vm.FiscalYear)) return null;

		if (string.IsNullOrWhiteSpace(vm.FiscalPeriod)) return null;

		if (vm.EndDate != null && vm.StartDate != null && vm.EndDate.Value < vm.StartDate.Value) return null;

		// The pair must be unique as a whole, so one period label may repeat across different
		// years but not within one year.
		var exists = await db.GLPeriod.AnyAsync(p => p.FiscalPeriod == vm.FiscalPeriod && p.FiscalYear == vm.FiscalYear);

		if (exists) return null;

		var period = db.GLPeriod.New();

		vm.ReflectionCopy(period);

		db.GLPeriod.Add(period);

		await db.SaveChangesAsync();

		return period.IDGLPeriod;
	}

	/// <summary>
	/// A null start date on the period makes the comparison false, so it never counts as
	/// overlapping. Another period that starts inside this one also overlaps, which catches a
	/// range that contains a shorter period.
	/// </summary>
	private bool StartOverlapsOtherPeriod(IGLPeriod<TKey> period)
	{
		return db.GLPeriod.Any(p => ((p.EndDate >= period.StartDate && p.StartDate <= period.StartDate) || (p.StartDate >= period.StartDate && p.StartDate <= period.EndDate)) && !p.IDGLPeriod.Equals(period.IDGLPeriod));
	}

	/// <summary>
	/// Flags another period whose range contains this period's end date; a null end date makes the
	/// comparison false, so it never counts as overlapping.
	/// </summary>
	private bool EndOverlapsOtherPeriod(IGLPeriod<TKey> period)
	{
		return db.GLPeriod.Any(p => (p.EndDate >= period.EndDate && p.StartDate <= period.EndDate) && !p.IDGLPeriod.Equals(period.IDGLPeriod));
	}

	public virtual async Task<IGLPeriod<TKey>?> GetGLPeriod<GLPeriod>(TKey id) where GLPeriod : class, IGLPeriod<TKey>, new()
	{
		var result = await db.GLPeriod.Where(a => a.IDGLPeriod.Equals(id)).FirstOrDefaultAsync();

		if (result != null) return result;

		return null;
	}

	public virtual async Task<TKey?> SaveGLPeriod<GLPeriod>(GLPeriod vm) where GLPeriod : class, IGLPeriod<TKey>, new()
	{
		var period = await db.GLPeriod.FindAsync(vm.IDGLPeriod);
		// Values are copied onto the tracked row before the checks run; a failed check returns
		// before SaveChangesAsync, so this call saves nothing.
		vm.ReflectionCopy(period);

		if (StartOverlapsOtherPeriod(vm)) return null;
		if (EndOverlapsOtherPeriod(vm)) return null;

		if (string.IsNullOrWhiteSpace(vm.FiscalYear)) return null;

		if (string.IsNullOrWhiteSpace(vm.FiscalPeriod)) return null;

		if (vm.EndDate != null && vm.StartDate != null && vm.EndDate.Value < vm.StartDate.Value) return null;

		// Its own key is excluded, so an edit that keeps the same year and period labels is not
		// treated as a duplicate.
		var exists = await db.GLPeriod.AnyAsync(p => p.FiscalPeriod == vm.FiscalPeriod && p.FiscalYear == vm.FiscalYear && !p.IDGLPeriod.Equals(vm.IDGLPeriod));

		if (exists) return null;

		await db.SaveChangesAsync();

		return period.IDGLPeriod;
	}

	public virtual async Task<string> DeleteGLPeriod(TKey id)
	{
		var found = await db.GLPeriod.FindAsync(id);

		if (found == null) return "NOTFOUND";

		db.GLPeriod.Remove(found);

		await db.SaveChangesAsync();

		return "OK";
	}

	public virtual async Task<string> AddYear()
	{
		var result = "";

		// The latest period is the one with the greatest end date, and its fiscal year is the one
		// that gets copied.
		var latestPeriod = await db.GLPeriod.OrderByDescending(o => o.EndDate).FirstOrDefaultAsync();

		if (latestPeriod == null || latestPeriod.FiscalYear == null || latestPeriod.StartDate == null) return "NOTFOUND";

		var startDate = latestPeriod.StartDate.Value.AddYears(1);

		// Moving dates one year would collide if the latest period spans a year or more; for
		// example, start 2024-01-01 and end 2025-01-01 give a new start of 2025-01-01, which is
		// not after the end, so "ERROR".
		if (latestPeriod.EndDate >= startDate) return "ERROR";

		var periods = await db.GLPeriod.Where(w => w.FiscalYear == latestPeriod.FiscalYear).OrderBy(o => o.EndDate).ToListAsync();

		if (periods == null || periods.Count < 1) return result;

		// A numeric label is moved on by one, so a year from July 2024 to June 2025 labelled
		// "2025" becomes "2026". Any other label falls back to the earliest period's end year plus
		// one; for example, a first period ending in 2023 gives "2024".
		int nextYear = int.TryParse(latestPeriod.FiscalYear, out var label) ? label + 1 : periods.FirstOrDefault().EndDate.Value.Year + 1;

		foreach (var period in periods)
		{
			var add = db.GLPeriod.New();

			add.FiscalYear = nextYear.ToString();
			add.FiscalPeriod = period.FiscalPeriod;
			add.Description = period.Description;
			add.StartDate = period.StartDate?.AddYears(1);
			add.EndDate = period.EndDate?.AddYears(1);

			db.GLPeriod.Add(add);
		}

		// All copies are saved in one call, without the overlap or uniqueness checks that
		// AddGLPeriod runs.
		await db.SaveChangesAsync();

		result = "OK";

		return result;
	}
}
