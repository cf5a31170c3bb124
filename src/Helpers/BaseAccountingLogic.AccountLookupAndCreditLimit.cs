using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.Accounting.Helpers
{
    /// <summary>
    /// This class will contain the common methods, I mean those used by more than one business class
    /// Note that client applications will have their business classes and maybe they will have
    /// common methods too, in that case those methods could be also written in their own business classes
    /// or a common client class can be created, of course.
    /// </summary>

    public abstract partial class BaseAccountingLogic<TKey> where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Finds the first GL account with a cheque record whose number contains the typed text; on
        /// no match or blank input the result keeps its defaults.
        /// </summary>
        public async Task<GLAccountNumberValidResult> GetGLAccountIDFromAccountNumber(string accountNumber)
        {
            // Only the text before the first dash is matched, so "1200-05-3" searches for "1200"
            // and the segments are ignored.
            if (!string.IsNullOrWhiteSpace(accountNumber) && accountNumber.Contains("-"))
                accountNumber = accountNumber.Substring(0, accountNumber.IndexOf("-"));

            var result = new GLAccountNumberValidResult();

            if (!string.IsNullOrWhiteSpace(accountNumber))
            {
                // The inner join drops accounts with no GLChecking row, and ordering by account
                // number makes the first partial match the lowest number.
                var resultItem = await (from ga in db.GLAccount
                                        join gc in db.GLChecking on ga.IDGLAccount equals gc.GLAccountID
                                        where ga.AccountNumber.ToString().Contains(accountNumber)
                                        orderby ga.AccountNumber
                                        select new
                                        {
                                            GLAccountID = ga.IDGLAccount,
                                            GLAccountNumber = ga.AccountNumber,
                                            Description = ga.Description,
                                            Segment1 = ga.Segment1,
                                            Segment2 = ga.Segment2,
                                            NextCheck = gc.NextCheck.ToString()
                                        }).FirstOrDefaultAsync();

                if (resultItem != null)
                {
                    result.GLAccountID = resultItem.GLAccountID;
                    result.Description = resultItem.Description;
                    // Segment2 is appended only when Segment1 is present, e.g. 1200, "05", "3"
                    // gives "1200-05-3".
                    result.GLAccountNumber = resultItem.GLAccountNumber.ToString() + (resultItem.Segment1 == null ? "" : "-" + resultItem.Segment1 + (resultItem.Segment2 == null ? "" : "-" + resultItem.Segment2));
                    result.NextCheck = resultItem.NextCheck;
                }
            }

            return result;
        }

        /// <summary>
        /// A missing company or a null or zero credit limit means no limit, so the result is false.
        /// </summary>
        public async Task<bool> HasGLCreditLimitExceededAsync(TKey BillToCompanyID)
        {
            var company = await db.Company.Where(a => a.IDCompany.Equals(BillToCompanyID)).FirstOrDefaultAsync();
            if (company != null && company.CreditLimit.GetValueOrDefault() != 0)
            {
                var customerBalance = GetCustomerBalance(BillToCompanyID);
                // The balance must be strictly greater; equal to the limit is not exceeded.
                if (customerBalance > company.CreditLimit)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
