-- Test data for msbe_cleanSQL: range 2026-03-01 to 2026-03-11 (10 days)

INSERT INTO tblProviders (ProviderID, ProviderName, Active) VALUES
    ('T1', 'Alice', 1), ('T2', 'Bob', 1), ('T3', 'Carol', 1), ('T4', 'Dave', 0);

-- tasks 1 to 5 closed in the range (task 2 rescheduled), task 6 closed before it, task 7 open
INSERT INTO tblServiceTask (lngServiceTaskID, dtmServiceTaskEndDate, ysnOpen, ysnRescheduled) VALUES
    (1, '2026-03-02 00:00:00', 0, 0), (2, '2026-03-03 00:00:00', 0, 1), (3, '2026-03-05 00:00:00', 0, 0),
    (4, '2026-03-08 00:00:00', 0, 0), (5, '2026-03-10 00:00:00', 0, 0), (6, '2026-02-20 00:00:00', 0, 0),
    (7, NULL, 1, 0);

-- technicians T1 and T2 in the range, both on task 2; T3 outside it
INSERT INTO tblServiceTaskTech (lngServiceTaskTechID, lngServiceTaskID, strProviderID) VALUES
    (10, 1, 'T1'), (11, 2, 'T1'), (12, 2, 'T2'), (13, 3, 'T2'), (14, 4, 'T1'), (15, 5, 'T2'), (16, 6, 'T3'), (17, 7, 'T3');

-- 3 + 3 + 15 hours in the range, 12 hours on task 6 and 6 on the open task
INSERT INTO tblServiceTaskLabour (lngServiceTaskTechID, dtmStartDate, dblStartTime, dtmEndDate, dblEndTime) VALUES
    (10, '2026-03-02 00:00:00', 0.375, '2026-03-02 00:00:00', 0.5),
    (12, '2026-03-03 00:00:00', 0.5, '2026-03-03 00:00:00', 0.625),
    (13, '2026-03-04 00:00:00', 0.75, '2026-03-05 00:00:00', 0.375),
    (16, '2026-02-20 00:00:00', 0.25, '2026-02-20 00:00:00', 0.75),
    (17, '2026-03-09 00:00:00', 0.25, '2026-03-09 00:00:00', 0.5);

-- parts: task 1 21.00, task 2 12.00, task 3 100.00, task 6 50.00
INSERT INTO tblServiceTaskPartsUsed (lngTaskID, dblAvgCost, dblQuantity) VALUES
    (1, 10.5, 2), (2, 4, 3), (3, 100, 1), (6, 50, 1);
