/*
 * Dispatches a tracking and result pair to a delegate returning T, chosen by the tracking's
 * pointSource key; the static constructor runs PostureMetrics.Initialize before first use.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;

internal static class HandlerRegistry<T>
{
   public static Dictionary<MetricKey, HandlerRegistry<T>.Factory2> Handlers;

   static HandlerRegistry()
   {
      PostureMetrics.Initialize();
   }

   public static T Invoke(ExerciseTrackingBase tracking, ResultBase result)
   {
      // An unregistered pointSource makes the dictionary indexer throw KeyNotFoundException.
      HandlerRegistry<T>.Factory2 handler = Handlers[tracking.pointSource];
      return handler.Invoke(tracking, result);
   }

   public delegate T Factory2(ExerciseTrackingBase tracking, ResultBase result);
}
