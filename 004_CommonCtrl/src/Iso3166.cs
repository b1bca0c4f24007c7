using System;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.IO;

using CommonCL;

namespace CommonCtrl
{
	/// <summary>
	/// Supplies country and subdivision lists with per-culture names; instances come from
	/// CreateInstance, which reads a recent cache file directly or starts a background load.
	/// </summary>
	public class Iso3166
	{
		/// <summary>
		/// Stays null for instances built from a DataSet, so the getters below then skip waiting;
		/// otherwise every lookup blocks until the background load has populated the lists.
		/// </summary>
		private ManualResetEvent _evtComplete;

		#region ISO 3166 Country Codes 
		//http://www.iso.org/iso/english_country_names_and_code_elements
		//http://unstats.un.org/unsd/methods/m49/m49alpha.htm

		#region Country

		public class Name
		{
			public string en_US { get; set; }
			public string fr_CA { get; set; }
			public string es_PR { get; set; }
		}

		public class Country
		{
			internal Name _name = new Name();

			/// <summary>
			/// Picks the name by current UI culture, compared case-insensitively; any culture other
			/// than fr-CA or es-PR gets the English name.
			/// </summary>
			public string Name
			{
				get
				{
					if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "fr-ca")
						return _name.fr_CA;
					else if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "es-pr")
						return _name.es_PR;
					else
						return _name.en_US;
				}
			}

			public string Code { get; set; }
		}

		#endregion

		#region Country Subdivision (State, Provence, Territory, etc).

		// Subdivisions of countries are categorized as follows:
		// 1) Independent country
		//    Code: ALPHA-3
		// 2) Dependent country
		//    Code: ALPHA-3
		// 3) State, Provence, Territory, etc...
		//    Code: ALPHA-3 - 2
		//
		// IE [CA-ON, Canada - Ontario]
		// IE [AL, Albania]

		public class CountrySubdivision
		{
			internal Name _name = new Name();

			public string Name
			{
				get
				{
					if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "fr-ca")
						return _name.fr_CA;
					else if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "es-pr")
						return _name.es_PR;
					else
						return _name.en_US;
				}
			}

			public string Code { get; set; }
			public string CountryCode { get; set; }
		}

		#endregion

		//IE GetCountryByCode("us")
		//IE GetCountry("canada")
		private static string _iso3166FilePath { get; set; }
		private static string userFilePath { get; set; }
		private static string _userFilePath
		{
			get
			{
				if (string.IsNullOrWhiteSpace(userFilePath))
					userFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Northwind Billing" + Path.DirectorySeparatorChar + "Harbor Gateway");
				return userFilePath;
			}
		}
		private IsoCountryWorker _isoWorker;

		/// <summary>
		/// Sets the cache path before starting the worker; the completion handler reads that path
		/// and runs on a pool thread, so it never needs the creating thread to be free.
		/// </summary>
		public Iso3166()
		{
			_evtComplete = new ManualResetEvent(false);

			if (string.IsNullOrWhiteSpace(_iso3166FilePath))
				_iso3166FilePath = GetISOFilePath();

			_isoWorker = new IsoCountryWorker();
			_isoWorker.RunWorkerCompleted += _isoWorker_RunWorkerCompleted;
			_isoWorker.RunWorkerAsync();
		}

		private string GetISOFilePath()
		{
			return _userFilePath + Path.DirectorySeparatorChar + "iso_3166.xml";
		}

		/// <summary>
		/// Falls back in order: fresh worker result, then the cached file, then the embedded
		/// resource. Only a successful worker result rewrites the cache file.
		/// </summary>
		void _isoWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
			var ds = _isoWorker.Result;

			// If the web request failed, we try to read the data from the 
			// user's computer.
			if (ds == null)
			{
				// Try to read the file that exists in the user's appdata folder.
				if (File.Exists(_iso3166FilePath))
				{
					try
					{
						ds = new DataSet();
						// A corrupt or unreadable cache file is ignored and the embedded copy is
						// used instead.
						ds.ReadXml(_iso3166FilePath);
					}
					catch (Exception)
					{
						ds = null;
					}
				}

				// Otherwise, use the backup stored in the dll demo.
				if (ds == null)
				{
					ds = new DataSet();
					using (var sr = new StreamReader(Assembly.GetAssembly(typeof(Iso3166)).GetManifestResourceStream("CommonCtrl.data.iso_3166.xml")))
						ds.ReadXml(sr);
				}
			}
			else
			{
				try
				{
					ds.WriteXml(_iso3166FilePath);
				}
				catch (Exception)
				{
				}
			}

			PopulateData(ds);
			}
			finally
			{
			// Releases every lookup blocked on the event, even when loading fails.
			_evtComplete.Set();
			}
		}

		/// <summary>
		/// Used when a recent cache file was read, so no event is created and no waiting happens.
		/// </summary>
		private Iso3166(DataSet ds)
		{
			PopulateData(ds);
		}

		/// <summary>
		/// Expects tables "Country" and "Subdivision" with columns en-US, fr-CA, es-PR and code;
		/// subdivision codes must hold a hyphen, e.g. "CA-ON" gives CountryCode "CA" and Code "ON",
		/// and a code without one throws.
		/// </summary>
		private void PopulateData(DataSet ds)
		{
			string subdivisionCode;
			_countries = new List<Country>();
			foreach (DataRow row in ds.Tables["Country"].Rows)
			{
				Country country = new Country();
				country._name.en_US = row["en-US"].ToString();
				country._name.fr_CA = row["fr-CA"].ToString();
				country._name.es_PR = row["es-PR"].ToString();
				country.Code = row["code"].ToString();
				_countries.Add(country);
			}

			_subdivisions = new List<CountrySubdivision>();
			foreach (DataRow row in ds.Tables["Subdivision"].Rows)
			{
				CountrySubdivision country = new CountrySubdivision();
				country._name.en_US = row["en-US"].ToString();
				country._name.fr_CA = row["fr-CA"].ToString();
				country._name.es_PR = row["es-PR"].ToString();
				subdivisionCode = row["code"].ToString();
				country.Code = subdivisionCode.Split('-')[1];
				country.CountryCode = subdivisionCode.Split('-')[0];
				_subdivisions.Add(country);
			}
		}

		/// <summary>
		/// Reuses the cache file only if it was written within the last 30 minutes; an older,
		/// missing or unreadable file triggers a fresh background load.
		/// </summary>
		public static Iso3166 CreateInstance()
		{
			Iso3166 iso = null;

			if (!Directory.Exists(_userFilePath))
				Directory.CreateDirectory(_userFilePath);

			DataSet ds = null;
			if (File.Exists(_iso3166FilePath))
			{
				try
				{
					DateTime dt = File.GetLastWriteTime(_iso3166FilePath);
					if (dt.CompareTo(DateTime.Now.AddMinutes(-30)) > 0)
					{
						ds = new DataSet();
						ds.ReadXml(_iso3166FilePath);
					}
				}
				catch (Exception)
				{
					ds = null;
				}
			}

			// Have to create the instance in two steps since the constructor depends on an asynchronous call to a web service.
			if (ds == null)
				iso = new Iso3166();
			else
				iso = new Iso3166(ds);
			return iso;
		}

		private List<Country> _countries;
		public List<Country> Countries
		{
			get
			{
				if (_evtComplete != null)
					_evtComplete.WaitOne();

				return _countries;
			}
		}

		private List<CountrySubdivision> _subdivisions;
		public List<CountrySubdivision> Subdivisions
		{
			get
			{
				if (_evtComplete != null)
					_evtComplete.WaitOne();

				return _subdivisions;
			}
		}

		public List<CountrySubdivision> GetCountrySubdivisions(string countryCode)
		{
			//wait for the web call to finish
			if (_evtComplete != null)
				_evtComplete.WaitOne();

			return _subdivisions.Where(p => p.CountryCode == countryCode).OrderBy(p => p.Name).ToList();
		}

		/// <summary>
		/// Takes a country name or code; only the first matching country is used, and no match
		/// yields an empty list.
		/// </summary>
		public List<string> GetCountrySubdivisionNames(string match)
		{
			//wait for the web call to finish
			if (_evtComplete != null)
				_evtComplete.WaitOne();

			List<Country> countries = GetCountry(match);
			if (countries.Count == 0)
				return new List<string>();
			return _subdivisions.Where(p => p.CountryCode == countries[0].Code).OrderBy(p => p.Name).Select(p => p.Name).ToList();
		}

		public List<Country> GetCountryByName(string name)
		{
			//wait for the web call to finish
			if (_evtComplete != null)
				_evtComplete.WaitOne();

			return _countries.Where(p => string.Compare(p.Name, name, true) == 0).ToList();
		}

		/// <summary>
		/// Matches the trimmed input against the localized name or the code, both
		/// case-insensitively.
		/// </summary>
		public List<Country> GetCountry(string country)
		{
			//wait for the web call to finish
			if (_evtComplete != null)
				_evtComplete.WaitOne();

			if (country != null)
				country = country.Trim();

			return _countries.Where(p =>
				{
					return string.Compare(p.Name, country, true) == 0
						|| string.Compare(p.Code, country, true) == 0;
				}).ToList();
		}

		/// <summary>
		/// State matches by localized name or code, case-insensitively, within the first country
		/// that matches.
		/// </summary>
		public List<CountrySubdivision> GetSubdivision(string country, string state)
		{
			//wait for the web call to finish
			if (_evtComplete != null)
				_evtComplete.WaitOne();

			if (country != null)
				country = country.Trim();
			if (state != null)
				state = state.Trim();

			List<Country> countries = GetCountry(country);
			if (countries.Count == 0)
				return new List<CountrySubdivision>();

			return _subdivisions.Where(p =>
				{
					return (string.Compare(p.Name, state, true) == 0
						|| string.Compare(p.Code, state, true) == 0)
						&& p.CountryCode == countries[0].Code;
				}).ToList();
		}

		public List<Country> GetCountryByCode(string code)
		{
			//wait for the web call to finish
			if (_evtComplete != null)
				_evtComplete.WaitOne();

			if (code != null)
				code = code.Trim();

			// Unlike GetCountry, this comparison is exact and case-sensitive.
			return _countries.Where(p => p.Code == code).ToList();
		}

		public List<string> GetCountryNames()
		{
			//wait for the web call to finish
			if (_evtComplete != null)
				_evtComplete.WaitOne();

			return _countries.OrderBy(p => p.Name).Select(p => p.Name).ToList();
		}


		#endregion
	}
}
