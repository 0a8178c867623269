// Stand-in for the core's hidden number table: the real numbers are not in the checkout, so each
// entry is returned as its id in the asked number type (ned(30) gives 30, neg(3) gives 3.0).
namespace vBot.Core;

public static class ConstantProvider
{
    public static int Get(int id) => id;

    public static int ned(int id) => id;

    public static float nef(int id) => id;

    public static double neg(int id) => id;
}
