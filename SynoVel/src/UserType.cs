/*
 * Account tiers numbered from 1, so a default zero matches none.
 */
using System.Dynamic;

namespace SynoVel
{
	public enum UserType
	{
		Free = 1,
		Pro = 2,
		Pro2 = 3,
		Business = 4,
		BusinessAdmin = 5,
	}
}
