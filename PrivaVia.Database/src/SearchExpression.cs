using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;
using System.Configuration;
using System.Text.RegularExpressions;

namespace PrivaVia.Database
{
	[Serializable ( )]
    public class SearchExpression
    {
        private string _inputString;
        private string _searchString;
        private List<string> _searchStringsList;

        private static Regex _tokenizer =
            new Regex ( @"""(?<sentence>[^""]*)""|(?<word>[^\s\p{P}]+\*?)",
            RegexOptions.IgnoreCase | RegexOptions.Multiline |
            RegexOptions.ExplicitCapture | RegexOptions.Compiled |
            RegexOptions.IgnorePatternWhitespace );
        /// <summary>
        /// Removes non-word characters but includes word spaces for use in rendering.
        /// Therefore, Match values do not include non-word characters
        /// </summary>
        private static Regex _tokenizerIncludeWhitespace =
	        new Regex(@"""(?<sentence>[^""]*)""|(?<word>[^\s\p{P}]+\*?)|(?<space>\s*)", RegexOptions.Compiled);


        /// <summary>
		/// Creates the Ignore words from ignore words file
		/// </summary>
		private static void InitIgnoreWords()
		{
			// Built once per process, so later changes to the noise word files or settings are not
			// picked up.
			if ( IgnoreWords == null )
			{
				// File words are split on whitespace only and stored as written. The constructor
				// looks them up in lowercase.
				Regex wordNonPunct = new Regex ( @"([^\s]+)" );
				IgnoreWords = new Hashtable();

				IgnoreWords.Add("and", "x" );
				IgnoreWords.Add("or", "x" );
				IgnoreWords.Add("not", "x" );
				IgnoreWords.Add(",", "x" );
				IgnoreWords.Add(";", "x" );
				IgnoreWords.Add( "-", "x" );
				
				// Read the file line by line and add each word.
				if ( ConfigurationManager.AppSettings["NoiseWordFile"] != null )
				{
					using ( StreamReader sr = File.OpenText ( ConfigurationManager.AppSettings["NoiseWordFile"] ) )
					{
						string s = "";
						while ( ( s = sr.ReadLine() ) != null )
						{
							MatchCollection words = wordNonPunct.Matches ( s );
							for ( int i = 0; i < words.Count; i++ )
							{
								// Hashtable.Add throws on a duplicate key, so words already
								// present are skipped.
								if ( IgnoreWords[words[i].Value] == null )
									IgnoreWords.Add ( words[i].Value, "x" );
							}
						}
					}
				}
				if ( ConfigurationManager.AppSettings["NoiseWordFileExtension"] != null )
				{
					using ( StreamReader sr = File.OpenText ( ConfigurationManager.AppSettings["NoiseWordFileExtension"] ) )
					{
						string s = "";
						while ( ( s = sr.ReadLine() ) != null )
						{
							MatchCollection words = wordNonPunct.Matches ( s );
							for ( int i = 0; i < words.Count; i++ )
							{
								if ( IgnoreWords[words[i].Value] == null )
									IgnoreWords.Add ( words[i].Value, "x" );
							}
						}
					}
				}
			}
		}

		private static string FixSentence(string sentence)
		{
			// Expects the token with its surrounding quotes, so it must be at least two characters
			// long. The result is empty when every word inside is in IgnoreWords, and the caller
			// then drops it.
			string strippedSentence =  sentence.Substring ( 1, sentence.Length - 2 );
	        Regex charsNonPunct = new Regex ( @"([^\s\p{P}]+)" );
	        //find sentence except noise words
        	MatchCollection words = charsNonPunct.Matches ( strippedSentence );
	        for ( int j = 0; j < words.Count; j++ )
		        if ( IgnoreWords[words[j].Value] == null )
			        return sentence;
	        return String.Empty;
		}

        public SearchExpression(string inputString)
            : this(inputString, false)
        {
        }

        public SearchExpression(string inputString, bool autoWildcard)
        {
            _searchStringsList = new List<string>();
            _searchString = "";
            _inputString = inputString;
            StringBuilder newSearchString =
                new StringBuilder ( inputString.Length );
            //add the noise words to the hash table
            InitIgnoreWords();
            //tokenize the input string.
            MatchCollection tokens = _tokenizer.Matches ( inputString );
			//check whether we want to skip matches with only non-alphanumerical characters or not.
			bool skipNonAlphaNumMatches = false;
			// Only the exact value "1" turns this on.
			if (ConfigurationManager.AppSettings["SearchExpressionIgnoreNonAlphaNum"] != null && ConfigurationManager.AppSettings["SearchExpressionIgnoreNonAlphaNum"] == "1") 
				skipNonAlphaNumMatches = true;
			
			for (int i = 0; i < tokens.Count; i++)
            {
                string strKeyword = tokens[i].Value;

				if (strKeyword.StartsWith ( "\"" ) && strKeyword.EndsWith ( "\"" ) )
					strKeyword = FixSentence ( strKeyword );

                // This also drops the empty result of an all-noise phrase.
                if ( strKeyword.Length <= 1 ) //skip single characters
                    continue;
				
				//skip matches with only non-alphanumerical characters. (like a . or , alone).
				if (skipNonAlphaNumMatches) {
					bool bNonAlphaNumMatch = true;
					foreach (char c in strKeyword) {
						if (Char.IsLetterOrDigit(c)) {
							bNonAlphaNumMatch = false;
							break;
						}
					}
					if (bNonAlphaNumMatch) {
						continue;
					}
				} // end skip matches with only non-aplanumerical characters


                //skip keywords (and, or etc.) and noise words
                if ( IgnoreWords[strKeyword.ToLower()] != null )
                    continue;

                // " AND " goes only between kept terms. For example, cat and "big dog" x* gives
                // cat AND "big dog" AND "x*". With autoWildcard the first term becomes "cat*".
                if ( newSearchString.Length != 0 )
                    newSearchString.Append ( " AND " );

                //if a word has a * in it, an explicity wildcard, dont try
                //and add a wildcard at the end.
                if ( ( !strKeyword.StartsWith ( "\"" ) || !strKeyword.EndsWith ( "\"" ) ) &&
                    strKeyword.IndexOf ( "*" ) != -1 )
                    newSearchString.AppendFormat ( "\"{0}\"", strKeyword );
                else
                    if ( autoWildcard && ( !strKeyword.StartsWith ( "\"" ) ||
                        !strKeyword.EndsWith ( "\"" ) ) )
                        newSearchString.AppendFormat ( "\"{0}*\"", strKeyword );
                    else
                        newSearchString.Append ( strKeyword );

                // Terms are kept without any added wildcard, and phrases keep their quotes.
                _searchStringsList.Add ( strKeyword );
            }

            _searchString = newSearchString.ToString();
        }

        public static string FormatSearchString(string inputString)
		{
			MatchCollection tokens = _tokenizer.Matches(inputString);
			StringBuilder newSearchString = new StringBuilder();
			for (int i = 0; i < tokens.Count; i++)
			{
				string strKeyword = tokens[i].Value;

				if ( strKeyword.Length == 0 ) 
					continue;

				string strNextKeyword;
				// Looks one token ahead. At the end it uses an empty string, so the
				// last token is never followed by " and ".
				if (i < (tokens.Count-1))
					strNextKeyword = tokens[i+1].Value;
				else
					strNextKeyword = "";

					
				if ( !strKeyword.Equals ( "and" ) && !strKeyword.Equals ( "or" ) &&
					!strKeyword.Equals ( "not" ) && strNextKeyword.Length > 1 &&
					!strNextKeyword.Equals ( "and" ) && !strNextKeyword.Equals ( "or" ) )
				{
					newSearchString.Append ( strKeyword + " and " );
				}
				else
					newSearchString.Append ( strKeyword + " " );
			}
			return newSearchString.ToString();
		}


        /// <summary>
		/// Removes Ignore words from an input string
		/// </summary>
		/// <param name="inputString"></param>
		/// <returns></returns>
		public static string RemoveIgnoreWords(string inputString)
		{
			InitIgnoreWords();

			// The space group can match empty text, and those matches are skipped below.
			// Punctuation outside words and phrases is dropped, while whitespace is kept, so "the
			// cat" with "the" ignored gives " cat".
			MatchCollection tokens = _tokenizerIncludeWhitespace.Matches(inputString);
			StringBuilder outputString = new StringBuilder();
			foreach ( Match matchToken in tokens )
			{
				string strTokenValue = matchToken.Value;

				if ( strTokenValue.Length == 0 ) 
					continue;

				if ( IgnoreWords[strTokenValue.ToLower()] != null )
				{
					continue;
				}
				else
					outputString.Append ( strTokenValue );
			}

			return outputString.ToString();
		}

        public static string FixSentenceForLikeOperator(string txt)
        {
            // Literal % and _ are bracketed before * and ? are turned into them, so the new
            // wildcards are not escaped too. For example, "50%*a?" becomes "50[%]%a_".
            txt = txt.Replace("%", "[%]");
            txt = txt.Replace("*", "%");
            txt = txt.Replace("_", "[_]");
            txt = txt.Replace("?", "_");
            return txt;
        }

        private static Hashtable IgnoreWords	= null;

        public string InputString
        {
            get { return _inputString; }
        }

        public string SearchString
        {
            get { return _searchString; }
        }

        public List<string> SearchStringsList
        {
            get { return _searchStringsList; }
        }
    }
}
