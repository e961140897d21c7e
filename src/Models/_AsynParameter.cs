/*
 * Marks a parameter object that carries a settable priority for asynchronous work.
 */
namespace valrarex.Models
{
    public interface _AsynParameter
    {
        //异步优先级
        long AsynPriority { get; set; }
    }
}
