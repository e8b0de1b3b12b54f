/*
 * Reads country names and each country's region names from an XML text asset in Resources, once,
 * on the first call to either public getter. It keeps them in static fields for the rest of the
 * run. Both getters run initCountryRegion first, so they can be called in any order.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace clientPlatform
{
	public static class CountriesLoader 
	{

		private static Dictionary<string,string[]> regions = null;
		/// <summary>
		/// Fixed at 214 slots. Slots past the number of country elements stay null, and a 215th
		/// country element throws IndexOutOfRangeException.
		/// </summary>
		private static string[] countries = new string[214]; 

		private static void initCountryRegion()
		{
			// A non-null regions dictionary marks the data as already loaded.
			if (regions!=null)
				return;
			
			
			regions = new Dictionary<string, string[]> ();

			XmlDocument doc = new XmlDocument ();
			TextAsset meta = (TextAsset)Resources.Load ("PlatformResources/countries");
			
			using (XmlReader reader = XmlReader.Create (new StringReader(meta.text))) {

				doc.Load (reader);

				XmlNodeList root = doc.GetElementsByTagName ("root");
				XmlNodeList countriesRoot = ((XmlElement)root [0]).GetElementsByTagName ("countries");
				XmlNodeList regionsRoot = ((XmlElement)root [0]).GetElementsByTagName ("regions");

				int i = 0;
				XmlNodeList countriesList = ((XmlElement)countriesRoot [0]).GetElementsByTagName ("country");
				
				foreach (XmlElement oneElement in countriesList) {
					countries [i++] = oneElement.GetAttribute ("name");
				}
				
				
				foreach (XmlElement regionsElement in regionsRoot) {
					XmlNodeList regionsOfCountry = regionsElement.GetElementsByTagName ("country");
					
					foreach (XmlElement country in regionsOfCountry) {
						XmlNodeList regionNodes = country.GetElementsByTagName ("region");
						string[] reg = new string[regionNodes.Count];
						i = 0;
						foreach (XmlElement region in regionNodes) {
							reg [i++] = region.GetAttribute ("name");
						}
						
						// Dictionary.Add throws ArgumentException if the same country name appears
						// twice under regions.
						regions.Add (country.GetAttribute ("name"), reg);
					}
				}

			}

		}

		public static Dictionary<string,string[]> getRegions()
		{
			initCountryRegion ();
			return regions;
		}

		public static string[] getCountries()
		{
			initCountryRegion ();
			return countries;
		}

	}
}
