/*
 * Formats a duration for placeholder keys. time_span.auto_format picks the largest unit the span
 * reaches and parses the matching template with this same context. That template's placeholders
 * are then answered by the component keys below.
 */
using System;
using DataStructs;
using Logic;
using Shared.GlobalImpacts.GlobalBuffs;

namespace Common
{
  public class TimeSpanContext : Context
  {
    /// <summary>
    /// Both constructors overwrite this zero default.
    /// </summary>
    private TimeSpan _timeSpan = TimeSpan.Zero;

    public TimeSpanContext(TimeSpan time)
    {
      _timeSpan = time;
    }

    public TimeSpanContext(int seconds)
    {
      _timeSpan = TimeSpan.FromSeconds(seconds);
    }

    public override void resolve(string key, ref string value, ref bool result)
    {
      if (result)
        return;

      switch(key)
      {
        case "time_span.auto_format":
          // For example, 3 h 5 min has TotalDays below 1 and TotalHours at least 1, so it selects
          // "time_span.hh_mm". Anything under one second, including negative spans, gives an empty
          // string.
          if (_timeSpan.TotalDays >= 1)
            value = TextManager.Singleton.ParseAndFormat("time_span.d_hh", this);
          else if (_timeSpan.TotalHours >= 1)
            value = TextManager.Singleton.ParseAndFormat("time_span.hh_mm", this);
          else if (_timeSpan.TotalMinutes >= 1)
            value = TextManager.Singleton.ParseAndFormat("time_span.mm_ss", this);
          else if (_timeSpan.TotalSeconds >= 1)
            value = TextManager.Singleton.ParseAndFormat("time_span.ss", this);
          else
            value = string.Empty;
          result = true;
          break;
        case "time_span.d":
          // Days is unbounded, while the Hours, Minutes and Seconds keys give the part within the
          // next larger unit.
          value = _timeSpan.Days.ToString();
          result = true;
          break;
        case "time_span.h":
          value = _timeSpan.Hours.ToString();
          result = true;
          break;
        case "time_span.hh":
          value = _timeSpan.Hours.ToString("00");
          result = true;
          break;
        case "time_span.mm":
          value = _timeSpan.Minutes.ToString("00");
          result = true;
          break;
        case "time_span.mmm":
          // TotalMinutes is a double that is not wrapped at 60, so 90 seconds give "1.5".
          value = _timeSpan.TotalMinutes.ToString();
          result = true;
          break;
        case "time_span.ss":
          value = _timeSpan.Seconds.ToString("00");
          result = true;
          break;
      }
    }
  }
}
