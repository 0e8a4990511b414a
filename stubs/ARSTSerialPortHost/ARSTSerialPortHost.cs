// Stand-in for the serial port host that ZalraRex starts from <system dir>\BRILAVIO32\ and waits
// for by process name. The real one bridges a serial device and the INPUT/OUTPUT registry keys;
// the device is not rebuilt: this one keeps running and does nothing else.
using System.Threading;

Thread.Sleep(Timeout.Infinite);
