/*
 * Serializable pricing summary made of descriptive text, a price per tix and a minimum order, both
 * doubles that start at zero.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for GetTixPricingInfoResponse.
	/// </summary>
	[System.Serializable()]
	public class GetTixPricingInfoResponse2
	{
		public string Info;
		public double PricePerTix;
		public double MinimumOrder;
		
		public GetTixPricingInfoResponse2()
		{
		}
	}
}
