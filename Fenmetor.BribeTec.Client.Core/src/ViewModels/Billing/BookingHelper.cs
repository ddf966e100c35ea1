/*
 * Fetches bookings for a location, date range and product type, then fills in each booking's
 * company name with one batched lookup keyed by company id. It also builds grid cells for booking
 * details. Each cell's position comes from clipping the booking's start and end to a visible range
 * and turning the clipped offset and length into a whole-day column and span. The two paths share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    public static class BookingHelper
    {
        public static async Task<IEnumerable<BookingDto>> GetBookings(this IApiService apiService,
            string locationNumber,
            DateTime from,
            DateTime to,
            int productTypeId)
        {
            var bookings = await apiService.SearchBookings(locationNumber, from, to, productTypeId).ConfigureAwait(false);
            if(bookings is null)
            {
                // A null search result becomes an empty sequence, so callers can enumerate the
                // result without a null check.
                return  Enumerable.Empty<BookingDto>();
            }

            // The service's name lookup is passed in as a delegate, and CompanyName is set on
            // these same booking objects before they are returned.
            await ResolveBookings(bookings, apiService.GetAccountsNamesByTitanId).ConfigureAwait(false);

            return bookings;
        }

        public static GridItem CreateBookingCell(BookingDetails bookingDetails,
            DateTime rangeFrom,
            DateTime rangeTo)
        {
            var cell = new GridItemBookingDetails
            {
                BookingDetails = bookingDetails
            };
            CalculateGridPlacements(cell, rangeFrom, rangeTo);
            return cell;
        }

        private static async Task ResolveBookings(IEnumerable<BookingDto> bookings, Func<List<long>, Task<Dictionary<long, string>>> getAccountsNamesByIdsFunc)
        {
            if(bookings.IsEmpty())
            {
                return;
            }

            // Duplicate ids are removed so each company is requested once.
            var allCompanyIds = bookings.Select(x => x.CompanyId).Distinct().ToList();
            if(allCompanyIds.IsEmpty())
            {
                return;
            }

            var allCompanyNames = await getAccountsNamesByIdsFunc.Invoke(allCompanyIds).ConfigureAwait(false);
            if(allCompanyNames.IsEmpty())
            {
                return;
            }

            foreach(var booking in bookings)
            {
                // Ids that the lookup did not return leave that booking's CompanyName unchanged.
                if(!allCompanyNames.ContainsKey(booking.CompanyId))
                {
                    continue;
                }

                booking.CompanyName = allCompanyNames[booking.CompanyId];
            }
        }

        private static void CalculateGridPlacements(GridItemBookingDetails item, DateTime rangeFrom, DateTime rangeTo)
        {
            var product = item.BookingDetails;

            // Without details, Column and ColumnSpan keep their defaults.
            if (product is null)
            {
                return;
            }
            DateTime itemStart = product.StartDate;
            DateTime itemEnd = product.EndDate;

            // Clips the booking to the range, for example a range of 1 to 8 March with a booking
            // from 27 February to 3 March at noon gives a start of 1 March and an end of 3 March
            // at noon.
            long itemNormalizedStartTicksValue = Math.Max(rangeFrom.Ticks, itemStart.Ticks);
            long itemNormalizedEndTicksValue = Math.Min(rangeTo.Ticks, itemEnd.Ticks);

            // Day precision
            TimeSpan offset = new DateTime(itemNormalizedStartTicksValue) - rangeFrom;
            TimeSpan timeSpanFromTicks = TimeSpan.FromTicks(itemNormalizedEndTicksValue - itemNormalizedStartTicksValue);

            // Days truncates partial days, so that example gives Column 0 and ColumnSpan 2 for a
            // 2.5-day length.
            item.ColumnSpan = timeSpanFromTicks.Days;
            item.Column = offset.Days;
        }
    }
}
