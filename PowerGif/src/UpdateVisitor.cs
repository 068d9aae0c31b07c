/*
 * Walks the hardware tree, updating each hardware item and its sub-hardware, and registers each
 * temperature sensor found in TempSensoren.
 */
using OpenHardwareMonitor.Hardware;
using UnityEngine;

public class UpdateVisitor : IVisitor {
    public void VisitComputer(IComputer computer) {
        computer.Traverse(this);
    }
    public void VisitHardware(IHardware hardware) {
        hardware.Traverse(this);
        hardware.Update();
        foreach(IHardware subHardware in hardware.SubHardware) {
            subHardware.Accept(this);
        }
    }
    public void VisitSensor(ISensor sensor) {
        if(sensor.SensorType == SensorType.Temperature) {
            
            // Sensors with identical hardware and sensor names share this key, so only the first
            // one is registered.
            string key = sensor.Hardware.Name + " / " + sensor.Name;
            // Wenn es diesen sensor noch nicht in der Liste gibt, dann füge ihn zur Liste hinzu
            if(!TempSensoren.HasSensor(key)) {
                TempSensoren.AddSensor(key, sensor);
                Debug.Log("Sensor added " + key);
            }
        }
    }
    public void VisitParameter(IParameter parameter) { }
}
