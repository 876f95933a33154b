// The unit tables are reached as Unit.UnitType, Unit.Units, ... from every part, also from files
// outside the LORRAVIA namespace, where LORRAVIA.Unit is not in scope by its short name.
global using Unit = LORRAVIA.Unit;
