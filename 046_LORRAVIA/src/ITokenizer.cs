namespace LORRAVIA
{

	/// <summary>
	/// Pulls one token off the front of a trimmed string. A null return means no token, and remnant
	/// holds the unparsed rest.
	/// </summary>
	public interface ITokenizer
	{				
		/// <summary>
		/// Extracts a token from the beginning of the given sentence/phrase.
		/// Assumes that <paramref name="text"/> has been Trim()'ed.
		/// </summary>
		/// <param name="text">Assumed to be the beginning of the full sentence/phrase.</param>
		/// <param name="remnant">The part of <paramref name="text"/> remaining after removing the token prefix from <paramref name="text"/>.</param>
		/// <returns>The parsed token, or <c>null</c> if not applicable.</returns>
		object ExtractToken(string text, out string remnant);
	}

}
