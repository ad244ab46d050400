using System;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Abstrakte Basis eines TLV-Knotens (Typ, Länge, Wert): die Eigenschaften, über die ein
	/// Knoten gelesen und gesetzt wird. TLVNode implementiert sie.
	/// </summary>
	[Serializable]
	public abstract class VirtualTLVNode
	{
		/// <summary>Anzahl der Unterknoten.</summary>
		public abstract Int32 ChildCount { get; }

		/// <summary>Der DER-kodierte Typ.</summary>
		public abstract Byte[] Type { get; }

		/// <summary>Der Typ als Hex-Zeichenkette.</summary>
		public abstract string TypeHexString { get; }

		/// <summary>Der Wert (ohne Typ und Länge).</summary>
		public abstract Byte[] Value { get; set; }

		/// <summary>Der Wert als Hex-Zeichenkette.</summary>
		public abstract string ValueHexString { get; set; }

		/// <summary>Die DER-Kodierung als Base64-Zeichenkette.</summary>
		public abstract string BinaryBase64String { get; set; }

		/// <summary>Die DER-Kodierung.</summary>
		public abstract Byte[] Binary { get; set; }

		/// <summary>Die DER-Kodierung als Hex-Zeichenkette.</summary>
		public abstract string BinaryHexString { get; set; }
	}
}
