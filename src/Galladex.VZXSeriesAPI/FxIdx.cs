/*
 * Lists 100 effect presets as enum members. Each member has a Description string equal to its own
 * C# name and a DisplayName label whose number is the member's zero-based value plus one:
 * BRIGHT_HALL_LARGE_ROOM_1 is 0 and shows "01", and SLAP_BACK_SLOW_ECHO is 99 and shows "100". The
 * values are implicit, so declaration order is the numbering. Inserting, deleting or moving a
 * member shifts every later value and puts each later label prefix off by that shift unless the
 * labels are renumbered too. Members fall into runs of one family, and each run shares the text
 * before the dash in its label.
 */
using System.ComponentModel;
using DisplayNameAttribute = Galladex.Utilities.DisplayNameAttribute;

namespace Galladex.VZXSeriesAPI
{
	public enum FxIdx
	{
		/// <summary>
		/// Bright Hall run, values 0 through 9, labels 01 to 10. Here and below, each Description
		/// string repeats its member name letter for letter, so renaming a member without its
		/// Description breaks that match.
		/// </summary>
		[Description("BRIGHT_HALL_LARGE_ROOM_1")]
		[DisplayName("01: Bright Hall - Large Room 1")]
		BRIGHT_HALL_LARGE_ROOM_1, 
		[Description("BRIGHT_HALL_LARGE_ROOM_2")]
		[DisplayName("02: Bright Hall - Large Room 2")]
		BRIGHT_HALL_LARGE_ROOM_2, 
		[Description("BRIGHT_HALL_LARGE_HALL_1")]
		[DisplayName("03: Bright Hall - Large Hall 1")]
		BRIGHT_HALL_LARGE_HALL_1, 
		[Description("BRIGHT_HALL_LARGE_HALL_2")]
		[DisplayName("04: Bright Hall - Large Hall 2")]
		BRIGHT_HALL_LARGE_HALL_2, 
		[Description("BRIGHT_HALL_LARGE_HALL_3")]
		[DisplayName("05: Bright Hall - Large Hall 3")]
		BRIGHT_HALL_LARGE_HALL_3, 
		[Description("BRIGHT_HALL_CHURCH_1")]
		[DisplayName("06: Bright Hall - Church 1")]
		BRIGHT_HALL_CHURCH_1, 
		[Description("BRIGHT_HALL_CHURCH_2")]
		[DisplayName("07: Bright Hall - Church 2")]
		BRIGHT_HALL_CHURCH_2, 
		[Description("BRIGHT_HALL_CATHEDRAL_1")]
		[DisplayName("08: Bright Hall - Cathedral 1")]
		BRIGHT_HALL_CATHEDRAL_1, 
		[Description("BRIGHT_HALL_CATHEDRAL_2")]
		[DisplayName("09: Bright Hall - Cathedral 2")]
		BRIGHT_HALL_CATHEDRAL_2, 
		[Description("BRIGHT_HALL_CATHEDRAL_3")]
		[DisplayName("10: Bright Hall - Cathedral 3")]
		BRIGHT_HALL_CATHEDRAL_3, 
		/// <summary>
		/// Bright Plate run, values 10 through 19, labels 11 to 20, with three short, three medium
		/// and four long variants.
		/// </summary>
		[Description("BRIGHT_PLATE_SHORT_PLATE_1")]
		[DisplayName("11: Bright Plate - Short Plate 1")]
		BRIGHT_PLATE_SHORT_PLATE_1, 
		[Description("BRIGHT_PLATE_SHORT_PLATE_2")]
		[DisplayName("12: Bright Plate - Short Plate 2")]
		BRIGHT_PLATE_SHORT_PLATE_2, 
		[Description("BRIGHT_PLATE_SHORT_PLATE_3")]
		[DisplayName("13: Bright Plate - Short Plate 3")]
		BRIGHT_PLATE_SHORT_PLATE_3, 
		[Description("BRIGHT_PLATE_MEDIUM_PLATE_1")]
		[DisplayName("14: Bright Plate - Medium Plate 1")]
		BRIGHT_PLATE_MEDIUM_PLATE_1, 
		[Description("BRIGHT_PLATE_MEDIUM_PLATE_2")]
		[DisplayName("15: Bright Plate - Medium Plate 2")]
		BRIGHT_PLATE_MEDIUM_PLATE_2, 
		[Description("BRIGHT_PLATE_MEDIUM_PLATE_3")]
		[DisplayName("16: Bright Plate - Medium Plate 3")]
		BRIGHT_PLATE_MEDIUM_PLATE_3, 
		[Description("BRIGHT_PLATE_LONG_PLATE_1")]
		[DisplayName("17: Bright Plate - Long Plate 1")]
		BRIGHT_PLATE_LONG_PLATE_1, 
		[Description("BRIGHT_PLATE_LONG_PLATE_2")]
		[DisplayName("18: Bright Plate - Long Plate 2")]
		BRIGHT_PLATE_LONG_PLATE_2, 
		[Description("BRIGHT_PLATE_LONG_PLATE_3")]
		[DisplayName("19: Bright Plate - Long Plate 3")]
		BRIGHT_PLATE_LONG_PLATE_3, 
		[Description("BRIGHT_PLATE_LONG_PLATE_4")]
		[DisplayName("20: Bright Plate - Long Plate 4")]
		BRIGHT_PLATE_LONG_PLATE_4, 
		/// <summary>
		/// Echo+Reverb run, values 20 through 29, labels 21 to 30; each name carries the
		/// millisecond figure from its label plus a REV index that climbs from 1 to 10 alongside
		/// it.
		/// </summary>
		[Description("ECHO_REVERB_95_MS_REV1")]
		[DisplayName("21: Echo+Reverb - 95ms + Rev1")]
		ECHO_REVERB_95_MS_REV1, 
		[Description("ECHO_REVERB_125_MS_REV2")]
		[DisplayName("22: Echo+Reverb - 125ms + Rev2")]
		ECHO_REVERB_125_MS_REV2, 
		[Description("ECHO_REVERB_155_MS_REV3")]
		[DisplayName("23: Echo+Reverb - 155ms + Rev3")]
		ECHO_REVERB_155_MS_REV3, 
		[Description("ECHO_REVERB_185_MS_REV4")]
		[DisplayName("24: Echo+Reverb - 185ms + Rev4")]
		ECHO_REVERB_185_MS_REV4, 
		[Description("ECHO_REVERB_220_MS_REV5")]
		[DisplayName("25: Echo+Reverb - 220ms + Rev5")]
		ECHO_REVERB_220_MS_REV5, 
		[Description("ECHO_REVERB_250_MS_REV6")]
		[DisplayName("26: Echo+Reverb - 250ms + Rev6")]
		ECHO_REVERB_250_MS_REV6, 
		[Description("ECHO_REVERB_280_MS_REV7")]
		[DisplayName("27: Echo+Reverb - 280ms + Rev7")]
		ECHO_REVERB_280_MS_REV7, 
		[Description("ECHO_REVERB_310_MS_REV8")]
		[DisplayName("28: Echo+Reverb - 310ms + Rev8")]
		ECHO_REVERB_310_MS_REV8, 
		[Description("ECHO_REVERB_345_MS_REV9")]
		[DisplayName("29: Echo+Reverb - 345ms + Rev9")]
		ECHO_REVERB_345_MS_REV9, 
		[Description("ECHO_REVERB_375_MS_REV10")]
		[DisplayName("30: Echo+Reverb - 375ms + Rev10")]
		ECHO_REVERB_375_MS_REV10, 
		/// <summary>
		/// Chorus run, values 30 through 35, labels 31 to 36: two chorus variants, each in slow,
		/// med and fast.
		/// </summary>
		[Description("CHORUS_CHORUS_1_SLOW")]
		[DisplayName("31: Chorus - Chorus 1 slow")]
		CHORUS_CHORUS_1_SLOW, 
		[Description("CHORUS_CHORUS_1_MED")]
		[DisplayName("32: Chorus - Chorus 1 med")]
		CHORUS_CHORUS_1_MED, 
		[Description("CHORUS_CHORUS_1_FAST")]
		[DisplayName("33: Chorus - Chorus 1 fast")]
		CHORUS_CHORUS_1_FAST, 
		[Description("CHORUS_CHORUS_2_SLOW")]
		[DisplayName("34: Chorus - Chorus 2 slow")]
		CHORUS_CHORUS_2_SLOW, 
		[Description("CHORUS_CHORUS_2_MED")]
		[DisplayName("35: Chorus - Chorus 2 med")]
		CHORUS_CHORUS_2_MED, 
		[Description("CHORUS_CHORUS_2_FAST")]
		[DisplayName("36: Chorus - Chorus 2 fast")]
		CHORUS_CHORUS_2_FAST, 
		/// <summary>
		/// Chorus+Echo follows as values 36 through 38, labels 37 to 39, with the third chorus
		/// variant in the same three speeds.
		/// </summary>
		[Description("CHORUS_ECHO_CHORUS_3_SLOW")]
		[DisplayName("37: Chorus+Echo - Chorus 3 slow")]
		CHORUS_ECHO_CHORUS_3_SLOW, 
		[Description("CHORUS_ECHO_CHORUS_3_MED")]
		[DisplayName("38: Chorus+Echo - Chorus 3 med")]
		CHORUS_ECHO_CHORUS_3_MED, 
		[Description("CHORUS_ECHO_CHORUS_3_FAST")]
		[DisplayName("39: Chorus+Echo - Chorus 3 fast")]
		CHORUS_ECHO_CHORUS_3_FAST, 
		/// <summary>
		/// Flanger is a single member, value 39, label 40.
		/// </summary>
		[Description("FLANGER_JET_FLANGER")]
		[DisplayName("40: Flanger - Jet Flanger")]
		FLANGER_JET_FLANGER, 
		/// <summary>
		/// Stereo Delay run, values 40 through 49, labels 41 to 50. The trailing _30 in each name
		/// matches the 30% in its label, and the ten millisecond steps are the same ten used by
		/// both Mono Delay runs.
		/// </summary>
		[Description("STEREO_DELAY_50_MS_30")]
		[DisplayName("41: Stereo Delay - 50 ms 30%")]
		STEREO_DELAY_50_MS_30, 
		[Description("STEREO_DELAY_95_MS_30")]
		[DisplayName("42: Stereo Delay - 95 ms 30%")]
		STEREO_DELAY_95_MS_30, 
		[Description("STEREO_DELAY_140_MS_30")]
		[DisplayName("43: Stereo Delay - 140 ms 30%")]
		STEREO_DELAY_140_MS_30, 
		[Description("STEREO_DELAY_185_MS_30")]
		[DisplayName("44: Stereo Delay - 185 ms 30%")]
		STEREO_DELAY_185_MS_30, 
		[Description("STEREO_DELAY_230_MS_30")]
		[DisplayName("45: Stereo Delay - 230 ms 30%")]
		STEREO_DELAY_230_MS_30, 
		[Description("STEREO_DELAY_280_MS_30")]
		[DisplayName("46: Stereo Delay - 280 ms 30%")]
		STEREO_DELAY_280_MS_30, 
		[Description("STEREO_DELAY_325_MS_30")]
		[DisplayName("47: Stereo Delay - 325 ms 30%")]
		STEREO_DELAY_325_MS_30, 
		[Description("STEREO_DELAY_370_MS_30")]
		[DisplayName("48: Stereo Delay - 370 ms 30%")]
		STEREO_DELAY_370_MS_30, 
		[Description("STEREO_DELAY_420_MS_30")]
		[DisplayName("49: Stereo Delay - 420 ms 30%")]
		STEREO_DELAY_420_MS_30, 
		[Description("STEREO_DELAY_465_MS_30")]
		[DisplayName("50: Stereo Delay - 465 ms 30%")]
		STEREO_DELAY_465_MS_30, 
		/// <summary>
		/// Mono Delay run at 40%, values 50 through 59, labels 51 to 60. Its names end in _40 and
		/// differ from the later 20% run (values 80 through 89) only in that suffix, which keeps
		/// identifiers and Descriptions unique even though the delay times repeat.
		/// </summary>
		[Description("MONO_DELAY_50_MS_40")]
		[DisplayName("51: Mono Delay - 50 ms 40%")]
		MONO_DELAY_50_MS_40, 
		[Description("MONO_DELAY_95_MS_40")]
		[DisplayName("52: Mono Delay - 95 ms 40%")]
		MONO_DELAY_95_MS_40, 
		[Description("MONO_DELAY_140_MS_40")]
		[DisplayName("53: Mono Delay - 140 ms 40%")]
		MONO_DELAY_140_MS_40, 
		[Description("MONO_DELAY_185_MS_40")]
		[DisplayName("54: Mono Delay - 185 ms 40%")]
		MONO_DELAY_185_MS_40, 
		[Description("MONO_DELAY_230_MS_40")]
		[DisplayName("55: Mono Delay - 230 ms 40%")]
		MONO_DELAY_230_MS_40, 
		[Description("MONO_DELAY_280_MS_40")]
		[DisplayName("56: Mono Delay - 280 ms 40%")]
		MONO_DELAY_280_MS_40, 
		[Description("MONO_DELAY_325_MS_40")]
		[DisplayName("57: Mono Delay - 325 ms 40%")]
		MONO_DELAY_325_MS_40, 
		[Description("MONO_DELAY_370_MS_40")]
		[DisplayName("58: Mono Delay - 370 ms 40%")]
		MONO_DELAY_370_MS_40, 
		[Description("MONO_DELAY_420_MS_40")]
		[DisplayName("59: Mono Delay - 420 ms 40%")]
		MONO_DELAY_420_MS_40, 
		[Description("MONO_DELAY_465_MS_40")]
		[DisplayName("60: Mono Delay - 465 ms 40%")]
		MONO_DELAY_465_MS_40, 
		/// <summary>
		/// Soft Hall run, values 60 through 69, labels 61 to 70, mirroring the ten Bright Hall
		/// variants name for name with SOFT in place of BRIGHT.
		/// </summary>
		[Description("SOFT_HALL_LARGE_ROOM_1")]
		[DisplayName("61: Soft Hall - Large Room 1")]
		SOFT_HALL_LARGE_ROOM_1, 
		[Description("SOFT_HALL_LARGE_ROOM_2")]
		[DisplayName("62: Soft Hall - Large Room 2")]
		SOFT_HALL_LARGE_ROOM_2, 
		[Description("SOFT_HALL_LARGE_HALL_1")]
		[DisplayName("63: Soft Hall - Large Hall 1")]
		SOFT_HALL_LARGE_HALL_1, 
		[Description("SOFT_HALL_LARGE_HALL_2")]
		[DisplayName("64: Soft Hall - Large Hall 2")]
		SOFT_HALL_LARGE_HALL_2, 
		[Description("SOFT_HALL_LARGE_HALL_3")]
		[DisplayName("65: Soft Hall - Large Hall 3")]
		SOFT_HALL_LARGE_HALL_3, 
		[Description("SOFT_HALL_CHURCH_1")]
		[DisplayName("66: Soft Hall - Church 1")]
		SOFT_HALL_CHURCH_1, 
		[Description("SOFT_HALL_CHURCH_2")]
		[DisplayName("67: Soft Hall - Church 2")]
		SOFT_HALL_CHURCH_2, 
		[Description("SOFT_HALL_CATHEDRAL_1")]
		[DisplayName("68: Soft Hall - Cathedral 1")]
		SOFT_HALL_CATHEDRAL_1, 
		[Description("SOFT_HALL_CATHEDRAL_2")]
		[DisplayName("69: Soft Hall - Cathedral 2")]
		SOFT_HALL_CATHEDRAL_2, 
		[Description("SOFT_HALL_CATHEDRAL_3")]
		[DisplayName("70: Soft Hall - Cathedral 3")]
		SOFT_HALL_CATHEDRAL_3, 
		/// <summary>
		/// Soft Plate run, values 70 through 79, labels 71 to 80, mirroring the Bright Plate run in
		/// the same way.
		/// </summary>
		[Description("SOFT_PLATE_SHORT_PLATE_1")]
		[DisplayName("71: Soft Plate - Short Plate 1")]
		SOFT_PLATE_SHORT_PLATE_1, 
		[Description("SOFT_PLATE_SHORT_PLATE_2")]
		[DisplayName("72: Soft Plate - Short Plate 2")]
		SOFT_PLATE_SHORT_PLATE_2, 
		[Description("SOFT_PLATE_SHORT_PLATE_3")]
		[DisplayName("73: Soft Plate - Short Plate 3")]
		SOFT_PLATE_SHORT_PLATE_3, 
		[Description("SOFT_PLATE_MEDIUM_PLATE_1")]
		[DisplayName("74: Soft Plate - Medium Plate 1")]
		SOFT_PLATE_MEDIUM_PLATE_1, 
		[Description("SOFT_PLATE_MEDIUM_PLATE_2")]
		[DisplayName("75: Soft Plate - Medium Plate 2")]
		SOFT_PLATE_MEDIUM_PLATE_2, 
		[Description("SOFT_PLATE_MEDIUM_PLATE_3")]
		[DisplayName("76: Soft Plate - Medium Plate 3")]
		SOFT_PLATE_MEDIUM_PLATE_3, 
		[Description("SOFT_PLATE_LONG_PLATE_1")]
		[DisplayName("77: Soft Plate - Long Plate 1")]
		SOFT_PLATE_LONG_PLATE_1, 
		[Description("SOFT_PLATE_LONG_PLATE_2")]
		[DisplayName("78: Soft Plate - Long Plate 2")]
		SOFT_PLATE_LONG_PLATE_2, 
		[Description("SOFT_PLATE_LONG_PLATE_3")]
		[DisplayName("79: Soft Plate - Long Plate 3")]
		SOFT_PLATE_LONG_PLATE_3, 
		[Description("SOFT_PLATE_LONG_PLATE_4")]
		[DisplayName("80: Soft Plate - Long Plate 4")]
		SOFT_PLATE_LONG_PLATE_4, 
		/// <summary>
		/// Second Mono Delay run at 20%, values 80 through 89, labels 81 to 90, using the same ten
		/// delay times as the 40% run in the same order.
		/// </summary>
		[Description("MONO_DELAY_50_MS_20")]
		[DisplayName("81: Mono Delay - 50 ms 20%")]
		MONO_DELAY_50_MS_20, 
		[Description("MONO_DELAY_95_MS_20")]
		[DisplayName("82: Mono Delay - 95 ms 20%")]
		MONO_DELAY_95_MS_20, 
		[Description("MONO_DELAY_140_MS_20")]
		[DisplayName("83: Mono Delay - 140 ms 20%")]
		MONO_DELAY_140_MS_20, 
		[Description("MONO_DELAY_185_MS_20")]
		[DisplayName("84: Mono Delay - 185 ms 20%")]
		MONO_DELAY_185_MS_20, 
		[Description("MONO_DELAY_230_MS_20")]
		[DisplayName("85: Mono Delay - 230 ms 20%")]
		MONO_DELAY_230_MS_20, 
		[Description("MONO_DELAY_280_MS_20")]
		[DisplayName("86: Mono Delay - 280 ms 20%")]
		MONO_DELAY_280_MS_20, 
		[Description("MONO_DELAY_325_MS_20")]
		[DisplayName("87: Mono Delay - 325 ms 20%")]
		MONO_DELAY_325_MS_20, 
		[Description("MONO_DELAY_370_MS_20")]
		[DisplayName("88: Mono Delay - 370 ms 20%")]
		MONO_DELAY_370_MS_20, 
		[Description("MONO_DELAY_420_MS_20")]
		[DisplayName("89: Mono Delay - 420 ms 20%")]
		MONO_DELAY_420_MS_20, 
		[Description("MONO_DELAY_465_MS_20")]
		[DisplayName("90: Mono Delay - 465 ms 20%")]
		MONO_DELAY_465_MS_20, 
		/// <summary>
		/// Doubling run, values 90 through 95, labels 91 to 96; the trailing letter in each name is
		/// the lowercase letter in its label.
		/// </summary>
		[Description("DOUBLING_LINEAR_1_A")]
		[DisplayName("91: Doubling - Linear 1a")]
		DOUBLING_LINEAR_1_A, 
		[Description("DOUBLING_LINEAR_1_B")]
		[DisplayName("92: Doubling - Linear 1b")]
		DOUBLING_LINEAR_1_B, 
		[Description("DOUBLING_LINEAR_2_A")]
		[DisplayName("93: Doubling - Linear 2a")]
		DOUBLING_LINEAR_2_A, 
		[Description("DOUBLING_LINEAR_2_B")]
		[DisplayName("94: Doubling - Linear 2b")]
		DOUBLING_LINEAR_2_B, 
		[Description("DOUBLING_LINEAR_2_C")]
		[DisplayName("95: Doubling - Linear 2c")]
		DOUBLING_LINEAR_2_C, 
		[Description("DOUBLING_LINEAR_2_D")]
		[DisplayName("96: Doubling - Linear 2d")]
		DOUBLING_LINEAR_2_D, 
		/// <summary>
		/// Reverse pair, values 96 and 97, labels 97 and 98.
		/// </summary>
		[Description("REVERSE_REVERSE_1")]
		[DisplayName("97: Reverse - Reverse 1")]
		REVERSE_REVERSE_1, 
		[Description("REVERSE_REVERSE_2")]
		[DisplayName("98: Reverse - Reverse 2")]
		REVERSE_REVERSE_2, 
		/// <summary>
		/// Slap-Back pair closes the list with values 98 and 99, labels 99 and 100.
		/// </summary>
		[Description("SLAP_BACK_FAST_ECHO")]
		[DisplayName("99: Slap-Back - Fast Echo")]
		SLAP_BACK_FAST_ECHO, 
		/// <summary>
		/// Last member, value 99, so its label "100" is the only three-digit prefix; the comma
		/// after it is legal C# and adds no member.
		/// </summary>
		[Description("SLAP_BACK_SLOW_ECHO")]
		[DisplayName("100: Slap-Back - Slow Echo")]
		SLAP_BACK_SLOW_ECHO, 
	}
}
