// the model base now lives in jalneRo (jalneRo/BaseModel.cs); WorkOrder.Library's models name it unqualified
global using BaseModel = jalneRo.BaseModel;
