/*
 * Names a dictionary type mapping string keys to bindings.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public interface IBindingDictionary : IDictionary<string, IBinding>
	{
	}
}
