/*
 * Holds three public static string fields for other code to read; the class has no behaviour of
 * its own.
 */
using System.Security.Cryptography;

public class Obfuscator
{
	public static string Condition = "ACCESS_KEY_PART_PLACEHOLDER";
	public static string Error = "SECRET_KEY_PART_PLACEHOLDER";
	public static string Default = "KEY_PART_PLACEHOLDER";
}
