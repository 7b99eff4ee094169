/*
 * Defines the fixed set of external services as shared instances, each with a short id, a second
 * id and a display name, and looks them up by id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Commons
{
	public class ServiceType
	{
		public static ServiceType Unknown = new ServiceType("Unk", "Unk", "");
		public static ServiceType QuickBooksOnline = new ServiceType("QBO", "QB", "QuickBooks Online");
		public static ServiceType QuickBooksDesktop = new ServiceType("QBD", "QBD", "QuickBooks Desktop");
		public static ServiceType Shopify = new ServiceType("Shopify", "Shopify", "Shopify");
		public static ServiceType FreshBooks = new ServiceType("FB", "FB", "FreshBooks");
		public static ServiceType ShipStation = new ServiceType("SST", "SST", "ShipStation");

		/// <summary>
		/// A new list is built on each call, so a caller may change it without affecting others.
		/// </summary>
		public static List<ServiceType> GetList()
		{
			return new List<ServiceType> { QuickBooksOnline, QuickBooksDesktop, Shopify, FreshBooks, ShipStation };
		}

		/// <summary>
		/// Matching ignores case, so "qbo" returns QuickBooksOnline; Unknown is not in GetList, so
		/// an unmatched id yields null rather than Unknown.
		/// </summary>
		public static ServiceType FromId(string id)
		{
			return GetList().FirstOrDefault(t => t.Id.Equals(id, System.StringComparison.InvariantCultureIgnoreCase));
		}

		public string Id { get; private set; }
		public string RegId { get; private set; }
		public string Name { get; private set; }

		private ServiceType(string id, string regid, string name)
		{
			Id = id;
			RegId = regid;
			Name = name;
		}


	}
}
