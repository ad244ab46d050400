/*
 * A configuration section with one required enum attribute, hashAlgorithm, which defaults to
 * RipeMd160; once GetRuntimeObject has run, the setter throws instead of changing the value.
 */
using System.Configuration;

namespace AlleLio.Cryptography
{
	public class HashAlgorithmConfig : ConfigurationSection {

		private static readonly ConfigurationProperty s_HashAlgorithm =
			new ConfigurationProperty("hashAlgorithm", typeof(HashAlgorithm),
			HashAlgorithm.RipeMd160, ConfigurationPropertyOptions.IsRequired);
	
		private ConfigurationPropertyCollection i_Properties;
		private bool i_ReadOnly;

		protected override ConfigurationPropertyCollection Properties
		{
			get{ return i_Properties; }
		}

		private bool IsReadOnly
		{
			get{ return i_ReadOnly; }
		}

		private void ThrowIfReadOnly(string propertyName)
		{
			if(this.IsReadOnly)
				throw new ConfigurationErrorsException("The property " + propertyName + " is read only.");
		}

		protected override object GetRuntimeObject()
		{
			// Marking the section read-only here locks the HashAlgorithm setter through
			// ThrowIfReadOnly.
			i_ReadOnly = true;
			return base.GetRuntimeObject();
		}

		public HashAlgorithm HashAlgorithm
		{
			get 
			{
				return (HashAlgorithm) this["hashAlgorithm"];
			}
			set 
			{
				ThrowIfReadOnly("hashAlgorithm");
				this["hashAlgorithm"] = value;
			}
		}
		
		public HashAlgorithmConfig() : this(HashAlgorithm.RipeMd160)
		{
			
		}

		public HashAlgorithmConfig(HashAlgorithm hashAlgorithm)
		{
			// The collection must exist before the indexer assignment below, because the base
			// indexer looks up attributes through Properties.
			i_Properties = new ConfigurationPropertyCollection();

			i_Properties.Add(s_HashAlgorithm);

			this["hashAlgorithm"] = hashAlgorithm;
		}
	}
}
