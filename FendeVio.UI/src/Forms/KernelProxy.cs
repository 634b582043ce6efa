/*
 * Wraps a Ninject IKernel in a COM-visible class with no generated class interface, exposing the
 * kernel given at construction through a read-only property.
 */
using Ninject;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FendeVio.UI.Forms
{
    [ComVisible(true)]
    [Guid("F708C0F0-9648-4E5E-B86D-4F229E74D4CD")]
    [ClassInterface(ClassInterfaceType.None)]
    public class KernelProxy
    {
        private readonly IKernel kernel;

        public IKernel Kernel
        {
            get
            {
                return this.kernel;
            }
        }

        public KernelProxy(IKernel kernel)
        {
            this.kernel = kernel;
        }
    }
}
