/*
 * Status levels for grading driver age and for check results.
 */
namespace GamingOptimizer.Core;

public enum DriverStatus { OK, Old, VeryOld }
public enum CheckStatus { OK, Warning, Bad }
