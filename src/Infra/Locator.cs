/*
 * Static holder that creates the shared settings, project service and trial manager on first
 * access and returns the same instance on every access after that.
 */
using Microsoft.Phone.Controls;
using System.ComponentModel;
using Microsoft.Phone.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Model;

namespace Timelapse2.Infra
{
	public class Locator
	{
		private static Model.Settings settings;
		public static Model.Settings Settings
		{
			get
			{
                if (settings == null)
                    settings = new Model.Settings();
                
                return settings;
			}
		}

		private static IProjectService service;
		public static IProjectService Service
		{
			get
			{
				// Under the designer a design-time service is built instead of one opened on the
				// app's database connection string.
				if (service == null)
				{
					if (DesignerProperties.IsInDesignTool)
					{
						service = new ProjectServiceDesign();
					}
					else
					{
						service = new ProjectService(App.ConnectionString);
					}
				}
				return service;
			}
		}

		private static Helpers.TrialManager trialManager;
		public static Helpers.TrialManager TrialManager
		{
			get
			{
				if (trialManager == null)
					trialManager = new Helpers.TrialManager();
				return trialManager;
			}
		}
	}
}
