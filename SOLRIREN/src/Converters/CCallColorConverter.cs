/*
 * Turns an elapsed call time written as "minutes:seconds" into a colour name for a binding. It
 * compares the time in seconds with two queue thresholds read from the preference controller and
 * returns the colour for the highest threshold passed. It returns "Transparent" when the value is
 * null, when no threshold is passed, or when parsing fails, in which case the error is logged.
 * ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using TWS_ContextPO;

namespace SOLRIREN.Converters
{
	class CCallColorConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{

			String color = "Transparent";
			try
			{

				if (value != null)
				{
					int seconds = convertTimeToSecond(value.ToString());
					int queue1After = TWS_Models.CUtils.ConvertStringToInt(CContextPO.Controllers.PreferenceController.TimeQueue1);
					int queue2After = TWS_Models.CUtils.ConvertStringToInt(CContextPO.Controllers.PreferenceController.TimeQueue2);

					// The larger threshold is tested last so its colour wins. For example, with
					// queue1 = 60 and queue2 = 30, 45 seconds gives ColorQueue2 and 90 seconds
					// gives ColorQueue1.
					if (queue1After > queue2After)
					{
						if (seconds > queue2After)
							color = CContextPO.Controllers.PreferenceController.ColorQueue2;
						if (seconds > queue1After)
							color = CContextPO.Controllers.PreferenceController.ColorQueue1;
					}
					else
					{
						if (seconds > queue1After)
							color = CContextPO.Controllers.PreferenceController.ColorQueue1;
						if (seconds > queue2After)
							color = CContextPO.Controllers.PreferenceController.ColorQueue2;
					}
				}
			}
			catch (Exception exception)
			{
				TWS_Logger.CLogger.Error(exception);
			}
			return color;
		}

		/// <summary>
		/// Splits at the first ':' and adds minutes × 60 to the seconds, so "02:15" gives 135; any
		/// parse exception surfaces in Convert's catch.
		/// </summary>
		private int convertTimeToSecond(string time)
		{
			string minute = time.Substring(0, time.IndexOf(':'));
			string sec = time.Substring(time.IndexOf(':') + 1, time.Length - time.IndexOf(':') - 1);
			return int.Parse(minute) * 60 + int.Parse(sec);

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
