/*
 * Static helpers for random numbers, asserts, colours, string checks, parsing and clock
 * formatting. Random seeds Unity's shared generator once, and that seed then applies to every
 * later Unity random call; the other helpers keep no state.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace Norvitia
{
	public static class kTools
	{
		/// <summary>
		/// Unity's integer Range excludes its upper bound, so one is added to make maxInclusive
		/// reachable; Random(1, 6) can return 6.
		/// </summary>
		public static int Random( int minInclusive, int maxInclusive )
		{
			// Seeding happens once per process, from the clock ticks truncated to int, on the
			// first call only.
			if( !randomSeedSet )
			{
				UnityEngine.Random.InitState( (int)System.DateTime.Now.Ticks );
				randomSeedSet = true;
			}

			return( UnityEngine.Random.Range( minInclusive, maxInclusive + 1 ) );
		}

		/// <summary>
		/// Throws whenever allowAssert is true, which is its initial value; there is no condition
		/// argument, so callers test the condition themselves.
		/// </summary>
		public static void Assert( string message )
		{
			if( allowAssert )
			{
				throw( new System.Exception( message ) );
			}
		}

		private static bool allowAssert = true;
		private static bool randomSeedSet = false;

		/// <summary>
		/// Takes 0–255 channel values and scales them to Unity's 0–1 range; RGBA(255, 128, 0) gives
		/// (1, about 0.502, 0, 1), with alpha opaque by default.
		/// </summary>
		public static Color RGBA( float r, float g, float b, float a = 255 )
		{
			return( new Color( r / 255, g / 255, b / 255, a / 255 ) );
		}


		public static bool IsValidEmailAddress( string email )
		{
			if( string.IsNullOrEmpty( email ) )
			{
				return( false );
			}

			// create regular expression 
			Regex regex = new Regex( "^((\\w+)|(\\w+[!#$%&'*+\\-,./=?^_`{|}~\\w]*[!#$%&'*+\\-,/=?^_`{|}~\\w]))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,10}|[0-9]{1,3})(\\]?)$" );

			string s = email;
			s = s.Trim();
			s = s.ToLower();
			s = s.Replace( " ", string.Empty );

			return( regex.IsMatch( s.Trim() ) );
		}

		public static bool IsValidString( string theString, int minimumLength = 0 )
		{
			// Whitespace-only text is rejected.
			if( ( string.IsNullOrEmpty( theString ) ) || ( theString.Trim().Length == 0 ) )
			{
				return( false );
			}
			
			// make sure min length is accepted
			if( theString.Length < minimumLength )
			{
				return( false );
			}
			
			return( true );
		}
		
		public static bool IsAlphaNumeric( string theString, bool allowSpace = false )
		{
			char[] chars = theString.ToCharArray();
			
			// remove any non letter or digit, if we allow space, we don't filter for it
			if( allowSpace )
			{
				// IsWhiteSpace also admits tabs and newlines, not only spaces.
				chars = Array.FindAll( chars,  ( char c ) => ( char.IsLetterOrDigit( c ) || char.IsWhiteSpace( c ) ) );
			}
			else
			{
				chars = Array.FindAll( chars, char.IsLetterOrDigit );
			}
			
			// The check works by comparing the filtered copy with the input, so an empty string
			// returns true.
			return( new string( chars ) == theString );
		}

		public static bool IsDouble( string number )
		{
			double ignore;
			return( double.TryParse( number, out ignore ) );
		}

		/// <summary>
		/// Any exception, including null, bad format or overflow, yields defaultValue.
		/// </summary>
		public static int TryParseInt( string str, int defaultValue = 0 )
		{
			try
			{
				return( int.Parse( str ) );
			}
			catch
			{
				return( defaultValue );
			}
		}

		public static float TryParseFloat( string str, float defaultValue )
		{
			try
			{
				return( float.Parse( str ) );
			}
			catch
			{
				return( defaultValue );
			}
		}

		public static string ConvertSecondsToClock( int theSeconds )
		{
			string theClock = string.Empty;


			if( theSeconds <= 0 )
			{
				theClock = string.Empty;
			}
			else
			{
				int Hours = theSeconds / 3600;
				theSeconds %= 3600;

				// Example: 3725 seconds gives 1 hour, then 125 left, 2 minutes, 5 seconds,
				// producing "1:02:05"; 125 seconds gives "02:05".
				int Minutes = (int)( (float)( theSeconds ) / 60.0f );
				theSeconds %= 60;

				int Seconds = theSeconds % 60;

				string strHours = string.Empty;
				if( Hours > 0 )
				{
					// only add hours if not zero
					strHours = Hours + ":"; 
				}

				theClock = strHours + Minutes.ToString( "00" ) + ":" + Seconds.ToString( "00" );
			}

			return( theClock );
		}
		
		/// <summary>
		/// Returns the quotient and puts the remainder in the out parameter; both truncate toward zero, so
		/// (-7, 2) gives -3 with remainder -1, and b of 0 throws DivideByZeroException.
		/// </summary>
		public static int kDivRem( int a, int b, out int remainder ) 
		{ 
			remainder = a % b; 
			return( a / b );  
		}
	}
}
