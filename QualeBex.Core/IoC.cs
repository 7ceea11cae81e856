/*
 * Holds one process-wide Ninject kernel; Setup registers a single ApplicationViewModel instance as
 * a constant, so every Get of that type returns the same object.
 */
using Ninject;

namespace QualeBex.Core
{
    public class IoC
    {
        public static IKernel Kernel { get; private set; } = new StandardKernel();

        public static void Setup()
        {
            BindViewModels();
        }

        private static void BindViewModels()
        {
            Kernel.Bind<ApplicationViewModel>().ToConstant(new ApplicationViewModel());
        }

        public static T Get<T>()
        {
            return Kernel.Get<T>();
        }
    }
}
