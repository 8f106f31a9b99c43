using System.Collections.Generic;
using EndpointModel = PAConfigModel.Models.Endpoint;

namespace PAConfig.Helpers
{
	/// <summary>
	/// Two different endpoints are equal only when both have the same non-empty user name, compared
	/// case-sensitively and ordinally, and the same Selected state. Two endpoints whose user names
	/// are both empty never match.
	/// </summary>
	internal class EndpointSelectedComparer : IEqualityComparer<EndpointModel>
	{
		// dans le cas d'un tri sur la propriété Selected, on compare d'abord les username 
		// ça permet de détecter les page avec les mêmes endpoints, mais avec une position différente
		public bool Equals( EndpointModel x, EndpointModel y )
		{
			// identical references
			if ( ReferenceEquals( x, y ) )
			{
				return true;
			}

			// one is null, the other is not
			if ( x == null || y == null )
			{
				return false;
			}

			// either username empty
			if ( string.IsNullOrEmpty( x.Username ) || string.IsNullOrEmpty( y.Username ) )
			{
				return false;
			}

			// username different
			if ( !x.Username.Equals( y.Username ) )
			{
				return false;
			}

			// username identical, check selected status
			return x.Selected == y.Selected;
		}

		//Calculates the hash code for the object 
		public int GetHashCode( EndpointModel endpoint )
		{
			// null object
			if ( endpoint == null )
			{
				return 0;
			}

			// hash code of username
			int usernameHash = endpoint.Username == null ? 0 : endpoint.Username.GetHashCode();

			// hash code of selected status
			int selectedHash = endpoint.Selected.GetHashCode();

			// hash is xor of previous
			return usernameHash ^ selectedHash;
		}
	}
}
