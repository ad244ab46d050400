/*
 * Price reply carrying a result code, comment and numeric price, plus an untyped PricingObj that
 * callers must cast themselves.
 */
namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for GetPriceForTixResponse.
	/// </summary>
	public class GetPriceForTixResponse2
	{
		public WebResultCode ResultCode;
		public string Comment;
		public double Price;
		public object PricingObj;
		
		public GetPriceForTixResponse2()
		{
		}
	}
}
