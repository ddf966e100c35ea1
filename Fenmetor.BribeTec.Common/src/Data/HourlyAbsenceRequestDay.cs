namespace Fenmetor.BribeTec.Common.Data
{
   using Fenmetor.BribeTec.Common.Helpers;

   /// <summary>
   /// Represents a day where the absence request is requested by the hour.
   /// </summary>
   public class HourlyAbsenceRequestDay : AbsenceRequestDay
   {
      private double _totalHours = 0.0;

      /// <inheritdoc />
      public override double TotalHours
      {
         get
         {
            return _totalHours;
         }

         set
         {
            SetProperty(ref _totalHours, value);
         }
      }

      /// <inheritdoc />
      public override EmployeeAbsenceDays ToDto()
      {
         // Our start should represent our current hours and end should be our current hours + our TotalHours;
         // We should begin pushing the start time out 1 hour for every absence hour.
         // For Example: We have worked 0 hours and are taking 8 hours of vacation, we should represent that request
         // as starting at 8 and ending at 16.
         var start = 8d;
         // For 8 hours of absence this gives Start 8 and End 16; 0 hours gives 8 to 8.
         var end = start + TotalHours;

         // Because the start is just assumed (8 != real start), we should use a Utc representation since the
         // timezone is actually not correct.
         return new EmployeeAbsenceDays
         {
            StartDate = Date.AsUtc(),
            Start = start,
            End = end,
         };
      }

      /// <summary>
      /// Gets a value indicating whether the absence request is empty.
      /// </summary>
      /// <returns>True if empty; else false.</returns>
      public override bool IsEmpty() => TotalHours == 0;
   }
}
