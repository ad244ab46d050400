/*
 * Concrete dictionary of bindings by name, usable as IBindingDictionary.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public class BindingDictionary : Dictionary<string, IBinding>, IBindingDictionary
	{
	}
}
