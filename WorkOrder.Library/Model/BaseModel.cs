// WorkOrder.Library's models use jalneRo.BaseModel by its short name
global using BaseModel = jalneRo.BaseModel;
