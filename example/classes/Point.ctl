# A typedef: its type and its default value.
typedef cluster<x:i32,y:i32> {1,2}
