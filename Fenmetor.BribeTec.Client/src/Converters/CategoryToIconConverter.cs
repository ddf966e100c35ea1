using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class CategoryToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only boxed ints are matched; a numeric string or long yields null.
            if (!(value is int))
            {
                return null;
            }
            var productCode = (int) value;
            // Maps product codes to icon font glyph names; several codes share a glyph.
            switch (productCode)
            {
                case 20089: //Telephone from 2nd March 2021 add
                case 20337: // Telephone
                case 20363: // Telephone - Local Accepted
                case 20364: // Telephone - International Accepted
                case 20365: // Telephone - Unaccepted
                case 20379: // Telephone - Free Calls
                    return "ths-phone-call";
                case 20316: // Supplemental Card
                case 20317: // Supplemental Card - Extra
                case 20318: // Supplemental Card - Unlimited
                case 20320: // Supplemental Card - Invoiced
                case 20321: // Supplemental Card - Extra Invoiced
                case 20322: // Supplemental Card - Unlimited Invoiced
                    return "ths-credit-card";
                case 20308: // Room Rental
                    return "ths-room-key";
                case 20309: // Store
                    return "ths-drawers";
                case 20310: // Full time employee- Dedicated
                case 20311: // Full time employee- Dedicated Invoiced
                    return "ths-customer";
                case 20312: // Video conferencing
                    return "ths-video-conference";
                case 20313: // Hot Desk - Daily (Drop-in)
                    return "ths-coffee-cup";
                case 20319: // Flexible Desk
                    return "ths-lounge-chair";
                case 20314: // Continuous Occupancy - Full Time
                    return "ths-continuous";
                case 20315: // Full time employee
                    return "ths-customer";
                case 20323: // Environment
                    return "ths-sprout";
                case 20324: // Refreshments
                    return "ths-food";
                case 20325: // Reception
                    return "ths-bellboy";
                case 20326: // Post
                    return "ths-printer";
                case 20025: // Admin Fee
                    return "ths-invoice-1";
                case 20328: // Courier
                    return "ths-courier";
                case 20329: // Meeting Room
                    return "ths-talk";
                case 20330: // Diary management
                    return "ths-calendar";
                case 20331: // Timetable
                    return "ths-timetable";
                case 20332: // Phone divert service
                    return "ths-city";
                case 20333: // Presentation Equipment
                    return "ths-projector";
                case 20334: // Note minutes
                    return "ths-log-out";
                case 20335: // Minute taking
                    return "ths-idea";
                case 20336: // Life assist
                    return "ths-life";
                case 20338: // Computer
                    return "ths-computer";
                case 20339: // Refreshments
                    return "ths-jug";
                case 20340: // Penalty
                    return "ths-sanction";
                case 20341: // Printing
                    return "ths-powerpoint";
                case 1003: // Meals Meeting
                    return "ths-talk-1";
                case 20342: // Team building
                    return "ths-team";
                case 20343: // Internet
                    return "ths-ethernet";
                case 20344: // Flex desk(monthly)
                    return "ths-desk-1";
                case 20345: // Cleaning
                    return "ths-cleaning";
                case 20346: // Car park
                    return "ths-helmet";
                case 20347: // Maintenance
                    return "ths-screwdriver";
                case 20348: // Meeting room silver
                    return "ths-table";
                case 20349: // Miscellaneous
                    return "ths-paperclip";
                case 20350: // Parking
                    return "ths-car";
                case 20351: // Price adjustment
                    return "ths-tag";
                case 20352: // Discount card
                    return "ths-card";
                case 20353: // Decoration
                    return "ths-flower";
                case 20354: // Mailbox
                    return "ths-post-stamp";
                case 20356: // Send external parcel
                    return "ths-package";
                case 20357: // Refund
                    return "ths-refund";
                case 20358: // Print / Photocopy
                    return "ths-price-tag";
                case 20359: // Sell supplies
                    return "ths-shopping-bag";
                case 20360: // Cash Float
                    return "ths-funds";
                case 20361: // Signage
                    return "ths-sign";
                case 20380:// Tranasction Fee
                    return "ths-invoice-2";
                case 20362: // Warehousing / Sorting
                    return "ths-warehouse";
                case 20366: // Tax
                    return "ths-tax";
                case 20367: // Media Conference
                    return "ths-video-conference";
                case 20368: // Hot Desk - Monthly
                    return "ths-desk";
                case 20369: // On Hold Allowance
                    return "ths-list";
                case 20370: // Throunding Adjustment
                    return "ths-storm";
            }
            // Unlisted codes return an empty string, so the icon is blank but not null.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
