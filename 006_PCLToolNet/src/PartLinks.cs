global using static PclEngine;
