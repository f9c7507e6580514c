// Joins the program to the conversion library (004), which runs the PCL interpreter.
extern alias P004;
global using static P004::Module1;
