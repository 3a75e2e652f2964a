/*
 * Holds a string and a decimal value as a serializable pair of plain get/set properties.
 */
using System;
using TAPuntoICliente;

namespace TA_Link
{	
	/// <summary>
	/// The attribute lets runtime serializers copy both private backing fields.
	/// </summary>
	[Serializable]
	public class FacturaTALinkMedioPago
	{	
		private string formaPago;
		private decimal monto;
		
		public string FormaPago
		{
			get { return formaPago; }
			set { formaPago = value; }
		}
		
		public decimal Monto
		{
			get { return monto; }
			set { monto = value; }
		}
		
	}
}
