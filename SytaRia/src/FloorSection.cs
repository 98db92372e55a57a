// A floor section is a room of the plan: nodes and features are placed along its outline.
global using FloorSection = global::RoomData;
