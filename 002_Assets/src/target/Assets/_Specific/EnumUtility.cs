/*
 * Bit-flag helpers for ints and enums, declared inside the System namespace. The generic versions
 * box the value and unbox it as int, so they work only for types whose underlying type is int;
 * others throw InvalidCastException.
 */
using System;

namespace System {
	public static class EnumUtility {
		public static bool hasFlag(int _iEnum, int _iFlag) {
			// Returns true only when every bit of the flag is set, so a zero flag always returns
			// true.
			return ((_iEnum & _iFlag) == _iFlag);
		}
		public static int setFlag(int _iEnum, int _iFlag) {
			return _iEnum | _iFlag;
		}
		public static int unsetFlag(int _iEnum, int _iFlag) {
			return _iEnum & ~_iFlag;
		}
		public static bool hasFlag<TEnum>(TEnum _enum, TEnum _flag) where TEnum : struct {
			int iEnum = (int)(System.Object)_enum;
			int iFlag = (int)(System.Object)_flag;
			return EnumUtility.hasFlag(iEnum, iFlag);
		}
		public static void setFlag<TEnum>(ref TEnum _enum, TEnum _flag) where TEnum : struct {
			int iEnum = (int)(System.Object)_enum;
			int iFlag = (int)(System.Object)_flag;
			iEnum = EnumUtility.setFlag(iEnum, iFlag);
			_enum = (TEnum)(System.Object)iEnum;
		}
		public static void unsetFlag<TEnum>(ref TEnum _enum, TEnum _flag) where TEnum : struct {
			int iEnum = (int)(System.Object)_enum;
			int iFlag = (int)(System.Object)_flag;
			iEnum = EnumUtility.unsetFlag(iEnum, iFlag);
			_enum = (TEnum)(System.Object)iEnum;
		}
	}
}
