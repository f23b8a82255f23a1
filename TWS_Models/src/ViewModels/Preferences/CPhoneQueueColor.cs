/*
 * Holds one theme preference entry: a parameter name, an integer time and a colour string, exposed
 * as plain properties.
 */
using Newtonsoft.Json;

namespace TWS_Models.ViewModels.Preferences
{
    public class CPhoneQueueColor
    {
		#region Private
		private const string _applicationName = "TWS-PHP";
		private const string _category = "Theme";

		private int _time;
		private string _color;
		private string _parameterName;
		#endregion

		#region Getter & Setter
		public string ParameterName
		{
			get { return _parameterName; }
			set { _parameterName = value; }
		}
		public int Time
		{
			get
			{
				return _time ;
			}
			set
			{
				// The comparison only skips writing a value that is already there. No change
				// notice is raised either way.
				if ( _time != value )
				{
					_time = value;
				}
			}
		}
		public string Color
		{
			get
			{
				return _color;
			}
			set
			{
				if ( _color != value )
				{
					_color = value;
				}
			}
		}
		#endregion
	}
}
