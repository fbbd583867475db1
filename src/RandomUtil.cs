/*
 * Produces random test values of many built-in types from one shared static Random. Strings come
 * from letters and digits or from a caller-given character set. Their length varies by up to a
 * delta either side, and a string is redrawn while it matches an excluded value; integer draws can
 * likewise skip excluded numbers. GetRandomObject dispatches on a Type, fills arrays of any rank
 * recursively with five items per dimension, and returns null for nullable types one time in ten.
 */
using System;
using System.Text;
using System.Drawing;
namespace Beldavia{
	public sealed class RandomUtil{
		
		private RandomUtil(){}
		/// <summary>
		/// All draws in the class use this one generator; GetRandomLetterAndDigit recreates it if
		/// it is ever null.
		/// </summary>
		private static Random r = new Random();
		private const String VALID_CHARACTERS_FOR_LETTERSTRING="abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		
		#region Defaults
		public const int DefaultStringLength = 20;
		public const int DefaultStringLengthVariation = 5;		
		public const int DefaultArrayLength = 5;
		/// <summary>
		/// Passed to IsTrue, so one nullable value in ten is null.
		/// </summary>
		public const int DefaultPercentageNullableNullOccurrance = 10; // 1/10 = 10%
		#endregion	
		public static bool GetRandomBoolean(){
			return r.Next(2)==1;
		}

		public static bool? GetRandomNullableBoolean(){
			// Next(3) yields 0, 1 or 2, so null comes one time in three and each boolean one time
			// in three.
			if (r.Next(3)!=0)
				return GetRandomBoolean();
			else
				return null;
		}

		public static string GetRandomString(){
			return GetRandomString(DefaultStringLength);
		}
		
		public static string GetRandomString(int length){
			return GetRandomString(length,DefaultStringLengthVariation);
		}

		public static string GetRandomString(int length, int delta){
			if (delta!=0){
				// The upper bound is exclusive, hence the +1: length 20 and delta 5 give 15 to 25.
				// Length 2 and delta 5 give -3 to 7, and the negatives are clamped to 0 below. A
				// negative delta puts the lower bound above the upper, and Random.Next throws.
				length = RandomUtil.GetRandomInt32(length-delta,length+delta+1);			
			}
			if (length<0)
				length=0;

			return GetRandomLetterAndDigitString(length);
		}

		public static string GetRandomLetterAndDigitString(int length){
			return GetRandomLetterAndDigitString(length,null);
		}

		public static string GetRandomLetterAndDigitString(params string[] notValidValues){
			return GetRandomLetterAndDigitString(DefaultStringLength, notValidValues);
		}

		public static string GetRandomLetterAndDigitString(int length, params string[] notValidValues){
			StringBuilder builder = new StringBuilder(length);
 
			for (int i=0;i<length;i++){
				builder.Append(RandomUtil.GetRandomLetterAndDigit());
			}
			string val = builder.ToString();
			// A result equal to an excluded value is discarded, and a new string of the same
			// length is drawn.
			if (!IsValidValue(val, notValidValues))
				return GetRandomLetterAndDigitString(length, notValidValues);
 
			return val;
		}

		public static string GetRandomLetterString(int length, int delta){
			return GetRandomString(length, delta, VALID_CHARACTERS_FOR_LETTERSTRING, null);
		}

		public static char GetRandomLetterAndDigit(){
			if (r == null)
				r = new Random();
			char ch;
			// look for A-Z and a-z and 0-9
			do{
				// Codes 48 to 122 span '0' to 'z'; the loop redraws the punctuation between the
				// digit, upper and lower ranges, leaving only ASCII letters and digits.
				int i = r.Next(48,123);
				ch = (char)i;
			}while(!Char.IsLetterOrDigit(ch));
			return ch;
		}

		private static bool IsValidValue(string value, string[] notValidValues){
			if (notValidValues == null || notValidValues.Length == 0)
				return true;

			for (int i = 0; i < notValidValues.Length; i++){
				// Excluded values are matched exactly and case-sensitively, and null entries are
				// skipped.
				if (notValidValues[i] != null && notValidValues[i].Equals(value))
					return false;
			}
			return true;
		}

		public static string GetRandomString(int length, int delta, string validCharacters, params string[] notValidValues){
			if (delta!=0)
				length = RandomUtil.GetRandomInt32(length-delta,length+delta+1);

			if (length<0)
				length=0;

			// Not very nice and DoS bad code! But, it works...
			string val;
			StringBuilder builder = new StringBuilder();
			// Each round appends length characters and checks the result. Before retrying it
			// removes exactly those characters, so every round starts with an empty builder.
			while (true){
				for (int i=0;i<length;i++){
					int charIndex = r.Next(validCharacters.Length);
					builder.Append(validCharacters[charIndex]);
				}
				val = builder.ToString();
				if (IsValidValue(val, notValidValues))
					break;
 
				builder.Remove(0,length);
			}
			return val;
		}

		/// <summary>
		/// Uses the default variation, so length 10 yields 5 to 15 characters.
		/// </summary>
		public static string GetRandomString(int length, string validCharacters){
			return GetRandomString(length, DefaultStringLengthVariation, validCharacters, null);
		}  

		public static int GetRandomInt32(){
			// Random.Next excludes its upper bound, so Int32.MaxValue itself is never returned.
			return GetRandomInt32(Int32.MinValue, Int32.MaxValue);
		}

		
		public static int GetRandomInt32(int maxValue){
			return GetRandomInt32(0, maxValue);
		}  
		
		public static int GetRandomInt32(int minValue, int maxValue){
			return GetRandomInt32(minValue,maxValue,null);
		}  

		public static int GetRandomInt32(int minValue, int maxValue, params int[] notValidValues){
			// Without an exclusion list the first draw is returned; otherwise draws repeat until
			// none matches.
			bool checkValues = notValidValues!=null && notValidValues.Length>0;
			int result;
			bool isValid;
			do{
				result = r.Next(minValue,maxValue);
				if (!checkValues)
					break;

				isValid=true;
				foreach (int notValid in notValidValues){
					if (notValid == result){
						isValid=false;
						break;
					}
				}
			}while(isValid==false);

			return result;
		}

		public static int GetRandomInt32Except(params int[] notValidValues){
			return GetRandomInt32(Int32.MinValue,Int32.MaxValue,notValidValues);
		}

		[CLSCompliant(false)]
		public static sbyte GetRandomSByte(){
			// The exclusive upper bound gives -128 to 126 here.
			return GetRandomSByte(SByte.MinValue,SByte.MaxValue);
		}
		
		[CLSCompliant(false)]
		public static sbyte GetRandomSByte(sbyte maxValue){
			return GetRandomSByte(0,maxValue);
		}  
		
		[CLSCompliant(false)]
		public static sbyte GetRandomSByte(sbyte minValue, sbyte maxValue){
			return (sbyte)r.Next(minValue,maxValue);
		}

		public static Enum GetRandomEnum(Type type){
			if (type == null)
				throw new ArgumentNullException("type");

			if (!typeof(Enum).IsAssignableFrom(type))
				throw new ArgumentException("The supplied type is not an enum","type");

			Array enums = Enum.GetValues(type);
			int i = r.Next(enums.Length);

			return enums.GetValue(i) as Enum;
		}

		public static decimal GetRandomDecimal(){
			// NextDouble lies in [0, 1), so the product ranges from zero towards Decimal.MinValue
			// or MaxValue, with the sign chosen by the coin toss.
			if (RandomUtil.GetRandomBoolean())
				return ((decimal)RandomUtil.r.NextDouble())* Decimal.MinValue;
			else
				return ((decimal)RandomUtil.r.NextDouble())* Decimal.MaxValue;
		}
  
		public static double GetRandomDouble(){
			if (RandomUtil.GetRandomBoolean())
				return RandomUtil.GetRandomDouble(Double.MaxValue);
			else
				return RandomUtil.GetRandomDouble(Double.MinValue);
		}

		public static double GetRandomDouble(double maxValue){
			return RandomUtil.r.NextDouble()* maxValue;
		}

		public static bool IsTrue(int percent){
			// Draws 1 to 100 inclusive, so percent 10 is true for 1 to 10, ten in a hundred; zero
			// or less is never true, and 100 always is.
			return RandomUtil.GetRandomInt32(1,101)<=percent;
		}

		public static char GetRandomChar(){
			// Covers every UTF-16 code unit from 0 to 65535, surrogate halves included.
			return (char)RandomUtil.GetRandomInt32(0,65536);
		}
  
		public static byte GetRandomByte(){
			return (byte)RandomUtil.GetRandomInt32(0,256);
		}
  
		public static Single GetRandomSingle(){
			if (RandomUtil.GetRandomBoolean())
				return RandomUtil.GetRandomSingle(Single.MaxValue);
			else
				return RandomUtil.GetRandomSingle(Single.MinValue);
		}
		
		public static Single GetRandomSingle(Single maxValue){
			return (Single)(RandomUtil.r.NextDouble() * maxValue);
		}

		/// <summary>
		/// Gets a random float value between minValue and maxValue (inclusive)
		/// x &lt;= result &lt;= y
		/// </summary>
		/// <param name="minValue">the least possible value (inclusive)</param>
		/// <param name="maxValue">the highest possible value (inclusive)</param>
		public static Single GetRandomSingle(Single minValue, Single maxValue){
			double span = maxValue - minValue;
			// The offset is NextDouble times the span, so min 2 and max 5 give 2 plus NextDouble
			// times 3.
			span = RandomUtil.GetRandomDouble(span);
			return minValue+(Single)span;
		}
  
		public static Int64 GetRandomInt64(){
			if (RandomUtil.GetRandomBoolean())
				return RandomUtil.GetRandomInt64(Int64.MaxValue);
			else
				return RandomUtil.GetRandomInt64(Int64.MinValue);
		}  

		public static Int64 GetRandomInt64(Int64 minValue, Int64 maxValue){
			Int64 span = maxValue - minValue;
			// Min is added to a scaled fraction of the span; for GetRandomDateTime min is
			// DateTime.MinValue.Ticks, zero, so the span is the maximum tick count.
			span = RandomUtil.GetRandomInt64(span);
			return span + minValue;
		}
  
		public static Int64 GetRandomInt64(Int64 maxValue){
			// The cast truncates towards zero, so a negative maxValue such as Int64.MinValue
			// yields values between maxValue and 0.
			return (Int64)(r.NextDouble() * maxValue);
		}
  
		public static Int16 GetRandomInt16(){
			// Adding 1 to the exclusive bound makes 32767 reachable.
			return (Int16)RandomUtil.GetRandomInt32(Int16.MinValue,Int16.MaxValue+1);
		}  

		public static object GetRandomTimeSpan(){
			return new TimeSpan(RandomUtil.GetRandomInt64());
		}

		public static object GetRandomDateTime(){
			return new DateTime(RandomUtil.GetRandomInt64(DateTime.MinValue.Ticks,DateTime.MaxValue.Ticks));
		}

		public static Color GetRandomColor(){
			// Each channel draws 0 to 255, and this FromArgb overload makes the colour fully
			// opaque.
			return Color.FromArgb(RandomUtil.r.Next(0,0x100),RandomUtil.r.Next(0,0x100),RandomUtil.r.Next(0,0x100));
		}

		/// <summary>
		/// Fills every element of an array of any rank by recursion. Indices holds the positions
		/// already fixed, one per outer dimension, and each call loops over the next dimension. For
		/// a 5 by 5 array the top call fixes row i, and the nested call sets [i,0] to [i,4].
		/// </summary>
		private static void InstanceArrayItems(Array array, Type type, int[] indices){
			int rank = 0;
			if (indices!=null)
				rank = indices.Length;

			int[] subIndices = new int[rank+1];
			if (rank>0)
				Array.Copy(indices,0,subIndices,0,indices.Length);

			for (int i=0;i<array.GetLength(rank);i++){
				subIndices[rank] = i;
				if (rank+1==array.Rank){
					// number of indices is equal to array rank
					object val = GetRandomObject(type);
					array.SetValue(val, subIndices);
				}else{
					InstanceArrayItems(array,type,subIndices);
				}
			}
		}

		public static object GetRandomObject(Type type){
			if (type == null)
				throw new ArgumentNullException("type");



			if (type.IsArray){
				// support multiple dimensions array but limit to the same number of dimensions for each dimension
				// just for simple testing purposes..

				Type elementType = type.GetElementType();
				// Every dimension gets DefaultArrayLength, so int[,] becomes 5 by 5 with 25 random
				// ints, and a jagged int[][] gets five random int[] elements.
				int[] indices = new int[type.GetArrayRank()];
				int i;
				for (i=0;i<indices.Length;i++)
					indices[i] = DefaultArrayLength;

				Array array = Array.CreateInstance(elementType,indices);
				InstanceArrayItems(array, elementType, null);
				return array;
			} else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)){  
				// nullable dirty hack
				if (IsTrue(DefaultPercentageNullableNullOccurrance))
					return null;
				// Non-null nullable values fall through as their underlying type, so int? yields
				// an int.
				type = type.GetGenericArguments()[0];
			}
			
			if (typeof(Enum).IsAssignableFrom(type))
				return RandomUtil.GetRandomEnum(type);

			// simple types..
			if (type == typeof(bool))
				return RandomUtil.GetRandomBoolean();
			if (type == typeof(string))
				return RandomUtil.GetRandomString();
			if (type == typeof(decimal))
				return RandomUtil.GetRandomDecimal();
			if (type == typeof(double))
				return RandomUtil.GetRandomDouble();
			if (type == typeof(int))
				return RandomUtil.GetRandomInt32();
			if (type == typeof(short))
				return RandomUtil.GetRandomInt16();
			if (type == typeof(long))
				return RandomUtil.GetRandomInt64();
			if (type == typeof(float))
				return RandomUtil.GetRandomSingle();
			if (type == typeof(byte))
				return RandomUtil.GetRandomByte();
			if (type == typeof(char))
				return RandomUtil.GetRandomChar();
			if (type == typeof(DateTime))
				return RandomUtil.GetRandomDateTime();
			if (type == typeof(TimeSpan))
				return RandomUtil.GetRandomTimeSpan();

			if (type.Equals(typeof(Color)))
				return RandomUtil.GetRandomColor();

			if (type.Equals(typeof(sbyte)))
				return RandomUtil.GetRandomSByte();


			// Types not listed, such as uint or Guid, end here.
			throw new NotImplementedException("GetRandomObject of type " + type.FullName + " is not implemented");
		}
	}

}
