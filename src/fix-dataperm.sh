#!/bin/sh
# fix-dataperm.sh: SimPadUpgradeViewModel uploads this script to a classic unit (SimPad, Link Box)
# and runs it as root before the upgrade file is copied to /data and installed from there: it
# gives the unit's account vitalsim2 the data folder back, with read and write rights on it.
chown -R vitalsim2:vitalsim2 /data
chmod -R u+rwX /data
