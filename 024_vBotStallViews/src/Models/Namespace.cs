// The stall panel names this namespace; its model (StallItem) is the core's.
namespace vBot.Stall.Models { }
