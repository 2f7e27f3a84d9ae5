// Stand-in for the host program, which is not part of this project: it only stays running until it is stopped.
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
